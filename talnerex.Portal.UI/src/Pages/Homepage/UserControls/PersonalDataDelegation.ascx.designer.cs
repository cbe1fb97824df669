namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class PersonalDataDelegation
    {
        protected global::System.Web.UI.HtmlControls.HtmlTable mainTable;

        public global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink DelegatedUserTextBoxLink;

        public global::talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker DelegationStartDate;

        public global::talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker DelegationEndDate;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl buttonsContainer;

        protected global::talnerex.Portal.UI.Controls.PortalButton buttonClear;

        protected global::talnerex.Portal.UI.Controls.Confirmation DelegationInfoDeletedConfirmation;
    }
}
