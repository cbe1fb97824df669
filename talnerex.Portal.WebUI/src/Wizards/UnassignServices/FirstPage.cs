/*
 * Builds the first page of the service-unassignment wizard, where the recipient whose services
 * will be removed is chosen. On the first wizard load it looks up the selected object and proposes
 * either its user ID or, failing that, the initiator of the activity. When the page is revisited
 * without a postback, it restores the recipient already stored on the shared order. When the page
 * is left, it clears the shared custom data if the recipient changed, then records the recipient
 * on the order for the later pages.
 */
using System;
using System.Drawing;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using System.Web.UI.HtmlControls;

namespace talnerex.Portal.WebUI.Wizards.UnassignServices
{
    public class FirstPage : WizardDataPageControl<UnassignServicesInfo>
    {
        protected TextBoxLink RecipientTextBoxLink;
        protected HtmlTableCell recipientStringCell;

        public override bool RequiresDataContext => true;

        #region Event handlers

        protected override void OnWizardLoad()
        {
            if (IsWizardFirstLoad)
            {
                // ISNULL takes the user ID when the object is a user and otherwise falls back to
                // the activity's initiator.
                FragmentRequestBase request = new FragmentRequestBase("SPSCommonClassBase", ColumnSelectOption.Standard, "ISNULL(T(SPSUserClassBase).ID, T(SPSActivityClassBase).Initiator) as UserID");
                request.Where = string.Format("[Expression-ObjectID]='{0}'", UserData.SelectObjects[0].ObjectId);
                request.Load();
                var row = request.DataSet.Tables[request.SelectTableName].Rows[0];
                // A value that does not parse becomes Guid.Empty, which ValidatePageData then
                // rejects.
                RecipientTextBoxLink.ReferencedFragmentID = ConvertHelper.ParseGuid(row["UserID"], Guid.Empty);
            }

            if ((!IsPagePostBack) && (!IsWizardFirstLoad))
            {
                RecipientTextBoxLink.ReferencedFragmentID = UserData.CustomData.Order.RecipientID;
            }

            // The light yellow background marks the recipient as a required field.
            RecipientTextBoxLink.TextBox.BackColor = Color.FromArgb(255, 255, 205);

            InitLabels();

            base.OnWizardLoad();
        }
        #endregion

        #region init functions

        protected virtual void InitLabels()
        {
            recipientStringCell.InnerText = GRM.GetString(typeof(FirstPage), "Recipient");
        }
        #endregion

        public override bool ValidatePageData()
        {
            // An empty ID means no recipient was chosen, so the user gets an alert and stays on
            // this page.
            if (RecipientTextBoxLink.ReferencedFragmentID == Guid.Empty)
            {
                RegisterStartupAlert(GRM.GetString(typeof(FirstPage), "Error.InputTitle"), GRM.GetString(typeof(FirstPage), "Error.Recipient"));
                return false;
            }
            return true;
        }

        public override void CollectPageData()
        {
            // check, if we have to reset the order that is shared across the different pages
            if (UserData.CustomData.Order.RecipientID != RecipientTextBoxLink.ReferencedFragmentID)
            {
                UserData.CustomData.Clear();
            }

            UserData.CustomData.Order.DeliveryUserID = RecipientTextBoxLink.ReferencedFragmentID;
            UserData.CustomData.Order.RecipientID = RecipientTextBoxLink.ReferencedFragmentID;
            UserData.CustomData.RecipientName = RecipientTextBoxLink.TextBox.Text;
            base.CollectPageData();
        }
    }
}
