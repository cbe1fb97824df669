namespace talnerex.Portal.UI.Pages.Support
{
    public partial class Announcements
    {
        protected global::talnerex.Portal.UI.UserControls.LightSearchPanel lightSearchPanel;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.AnnouncementsList announcementsList;
    }
}
