/*
 * Collects the decision reason and attachments for the decide wizard. A stored reason is put back
 * into the text box, and a temporary attachment folder is created once and kept in UserData. The
 * page cannot advance with an empty reason.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Common;
using talnerex.SPS.WebUI.Components.Controls.Attachments;
using talnerex.SPS.WebUI.Components.Controls.Wizards;

namespace talnerex.Portal.WebUI.Wizards.Decide
{
    public class SecondPage : BaseDecidePage
    {
        protected TextBox Reason;
        protected AttachmentList Attachments;

        protected override void OnLoad(EventArgs e)
        {
            // Moves the saved reason into the text box and clears it, so later loads keep the
            // posted text; CollectPageData writes it back.
            if (!string.IsNullOrEmpty(UserData.CustomData.Reason))
            {
                Reason.Text = UserData.CustomData.Reason;
                UserData.CustomData.Reason = "";
            }

            // A folder is created only when none is stored, so the same folder serves the rest of
            // the wizard.
            if(string.IsNullOrEmpty(UserData.CustomData.AttachmentFolder))
            {
                var attachmentFolder = DataHelper.GetTempDbStorageFolderName();
                UserData.CustomData.AttachmentFolder = attachmentFolder;
                Attachments.Folder = attachmentFolder;
            }
            base.OnLoad(e);
        }


        protected override void OnPreRender(EventArgs e)
        {
            // Disable Button for ApproveClip
            var renewButton = Wizard.FindControl("btnNext") as Button;
            // Removes any client onclick from the wizard's Next button.
            if (renewButton != null && !string.IsNullOrEmpty(renewButton.Attributes["onclick"]))
            {
                renewButton.Attributes["onclick"] = "";
            }
            base.OnPreRender(e);
        }

        #region implemented abstract members of WizardDataPageControl

        public override void CollectPageData()
        {
            UserData.CustomData.Reason = Reason.Text;
        }


        public override bool ValidatePageData()
        {
            // Any non-empty text passes, including whitespace. Otherwise an alert is registered
            // and false is returned.
            if (Reason.Text.Length > 0)
            {
                return true;
            }

            RegisterStartupAlert(GetPageString("Error.InputTitle"));
            return false;
        }

        #endregion
    }
}
