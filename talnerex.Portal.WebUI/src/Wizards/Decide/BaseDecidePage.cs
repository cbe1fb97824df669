/*
 * Base page for the Decide wizard's pages: cancelling releases the attachments kept in the folder
 * named by the wizard data, then the base cancel runs.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Components.Controls.Wizards;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.DataLayer;


namespace talnerex.Portal.WebUI.Wizards.Decide
{
    public class BaseDecidePage : WizardDataPageControl<DecideInfo>
    {
        public override bool OnCancel()
        {            
            ClearAttachments(UserData.CustomData.AttachmentFolder);
            return base.OnCancel();
        }

        /// <summary>
        /// Does nothing for a null or empty folder; otherwise an AttachmentsCleaner created for
        /// that folder releases its attachments.
        /// </summary>
        protected static void ClearAttachments(string attachmentFolder)
        {
            if (!String.IsNullOrEmpty(attachmentFolder))
            {
                AttachmentsCleaner attachmentsCleaner = new AttachmentsCleaner(attachmentFolder);
                attachmentsCleaner.ReleaseAttacments();
            }
        }
    }
}
