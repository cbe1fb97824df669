namespace talnerex.Portal.UI.Pages.Support
{
    public partial class AnnouncementDetails
    {
        protected global::talnerex.Portal.UI.Pages.Support.UserControls.Announcement announcement;
    }
}
