namespace talnerex.Portal.UI.Pages.Homepage
{
    public partial class ServicesOverview
    {
        protected global::talnerex.Portal.UI.Pages.Workplace.UserControls.ServiceBookingsList serviceBookingsList;
        protected global::talnerex.Portal.UI.Pages.Homepage.UserControls.ServicesOverviewSearchPanel servicesOverviewSearchPanel;
    }
}
