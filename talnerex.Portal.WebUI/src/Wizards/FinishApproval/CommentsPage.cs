/*
 * Collects a required reason text when an approval is finished. A reason already in the wizard
 * data is moved into the text box on load and cleared from the data; CollectPageData stores it
 * again, and ValidatePageData rejects an empty box with an alert.
 */
using System;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.FinishApproval
{
    public class CommentsPage : WizardDataPageControl<FinishOrderApprovalInfo>
    {
        protected System.Web.UI.WebControls.TextBox Reason;
        public override bool RequiresDataContext { get { return true; } }

        protected override void OnLoad(EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.UserData.CustomData.Reason))
            {
                Reason.Text = this.UserData.CustomData.Reason;
                this.UserData.CustomData.Reason = String.Empty;
            }
            base.OnLoad(e);

        }
        public override void CollectPageData()
        {
            this.UserData.CustomData.Reason = Reason.Text;
        }

        public override bool ValidatePageData()
        {
            // Only a length of zero fails, so a reason made only of spaces passes.
            if (Reason.Text.Length == 0)
            {
                this.RegisterStartupAlert(this.GetPageString("Error.InputReason"));
                return false;
            }
            return true;
        }
    }
}
