namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class ServicesOverviewSearchPanel
    {
        protected global::talnerex.Portal.UI.UserControls.CombineSearchTypes SearchTermCombineType;

        protected global::talnerex.Portal.UI.Controls.PortalButton buttonSearch;

        protected global::talnerex.Portal.UI.Controls.PortalDropDown typesDropDown;

        protected global::talnerex.Portal.UI.Controls.PortalDropDown categoriesDropDown;

        protected global::talnerex.Portal.UI.Controls.PortalDropDown paymentCyclesDropDown;

        protected global::System.Web.UI.WebControls.TextBox searchTermsInput;

        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink costCenterTextBoxLink;

        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink recipientTextBoxLink;

        protected global::System.Web.UI.WebControls.TextBox runningCostsInput;

        protected global::talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker provisionedAfterDate;

        protected global::talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker provisionedBeforeDate;

        protected global::System.Web.UI.HtmlControls.HtmlTable mainTable;
    }
}
