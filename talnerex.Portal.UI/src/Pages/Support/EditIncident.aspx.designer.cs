namespace talnerex.Portal.UI.Pages.Support
{
    public partial class EditIncident
    {
        protected global::talnerex.Portal.UI.Controls.Panel editIncidentPanel;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.IncidentForm incidentForm;
    }
}
