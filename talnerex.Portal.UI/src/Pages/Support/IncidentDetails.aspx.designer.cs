namespace talnerex.Portal.UI.Pages.Support
{
    public partial class IncidentDetails
    {
        protected global::talnerex.Portal.UI.Controls.Panel incidentPanel;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.Incident incident;
    }
}
