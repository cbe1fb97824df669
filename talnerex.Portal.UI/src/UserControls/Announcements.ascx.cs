/*
 * Adds an Announcement control to this user control on every load. The control gets a localized
 * header, an empty-list message resource and icon, the announcements from QuickStartHelper, and a
 * rotation interval taken from the service catalog configuration.
 */
using System;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.UserControls
{
    public class Announcements : BaseUserControl
    {
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get
            {
                // No main table is exposed for this control.
                return null;
            }
        }

        #region Load & Init controls methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            InitControls();
        }

        private void InitControls()
        {
            Announcement announcement = new Announcement();

            announcement.HeaderText = GetPageString("Annoucements.Header");
            announcement.EmptyListMessageResourceID = "Announcement_EmptyMessage";
            announcement.EmptyListImageUrl = "~/Images/Icons/48x48/information2.png";
            announcement.Announcements = QuickStartHelper.GetAnnouncements();
            // The configured duration is scaled by 1000 to give milliseconds, so a setting of 8
            // becomes 8000.
            announcement.MillisecondsBetweenAnnouncements = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AnnouncementDisplayDuration * 1000;

            this.Controls.Add(announcement);
        }

        #endregion
    }
}
