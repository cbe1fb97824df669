namespace talnerex.Portal.UI.Pages.Support
{
    public partial class Support
    {
        protected global::System.Web.UI.HtmlControls.HtmlTableRow annoucementsRow;

        protected global::System.Web.UI.WebControls.PlaceHolder quickStartPlaceHolder;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell reportIncidentCell;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.ReportNewIncident reportNewIncident;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell kbSearchCell;

        protected global::talnerex.Portal.UI.UserControls.LightSearchPanel lightSearchPanel;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.IncidentsList incidentsList;
    }
}
