/*
 * Announcement detail page that shows the announcement user control and gives navigation a single
 * breadcrumb. The breadcrumb text is read from the announcement object through the announcement
 * type's display-expression metadata. Its link points back to this page, carrying the tab id and
 * the announcement id in the query string.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class AnnouncementDetails : BasePage
    {
        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        public override Guid TabulatorId
        {
            get
            {
                // The base tab id wins whenever it is set; the support tab is used only when the
                // base returns Guid.Empty.
                return (base.TabulatorId != Guid.Empty) ?
                    base.TabulatorId :
                    Constants.TabulatorId_Support;
            }
        }

        private string GetAnnouncementDetailsUrl()
        {
            var baseUrl = ResolveUrl("~/Portal/Pages/Support/AnnouncementDetails.aspx");

            var getParams = new List<string>();
            getParams.Add(string.Format("TabulatorID={0}", TabulatorId));
            getParams.Add(string.Format("AnnouncementID={0}", announcement.AnnouncementID));

            // Produces e.g.
            // "/…/AnnouncementDetails.aspx?TabulatorID={guid}&AnnouncementID={guid}"; the values
            // are not URL-encoded, since Guid strings contain only hex digits and hyphens.
            return string.Format("{0}?{1}", baseUrl, string.Join("&", getParams.ToArray()));
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            List<NavigationItem> breadCrumbList = new List<NavigationItem>();
            Guid MetaType = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMAnnouncementType");
            // The metadata names which value of the announcement object to read, and the result is
            // cast to string for the breadcrumb text.
            string displayExpr = (string)ObjectReader.GetValue(MetaType, announcement.AnnouncementID,
                SPSDataEngineSchemaReader.TypeGetMetaInfo("SVMAnnouncementType", "DisplayExpression"));

            breadCrumbList.Add(new NavigationItem(GetAnnouncementDetailsUrl(), displayExpr));
            return breadCrumbList;
        }
    }
}
