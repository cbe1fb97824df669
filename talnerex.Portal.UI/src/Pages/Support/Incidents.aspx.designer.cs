namespace talnerex.Portal.UI.Pages.Support
{
    public partial class Incidents
    {
        protected global::talnerex.Portal.UI.Pages.Support.UserControls.IncidentsList incidentsList;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.IncidentsSearchPanel incidentsSearchPanel;
    }
}
