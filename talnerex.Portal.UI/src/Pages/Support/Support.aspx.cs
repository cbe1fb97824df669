/*
 * Support start page that combines a short incident list, a knowledge base light search, a table
 * of quick start tiles and an optional announcements row. OnInit hides the search combine-type
 * selector and wires the search click. A search does not show results here but redirects to
 * KnowledgeBase.aspx with the URL-encoded terms. OnLoad rebuilds the controls on every request,
 * postbacks included: incident list paging, search panel texts and visibility by knowledge base
 * tab permission, the quick start table, and the announcement row visibility from global
 * configuration.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Support.UserControls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Client.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using GRM = talnerex.SPS.WebUI.Resources.GRM;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class Support : BasePage
    {
        #region Implementation
        public override Guid TabulatorId
        {
            get
            {
                return (base.TabulatorId != Guid.Empty) ?
                    base.TabulatorId :
                    Constants.TabulatorId_Support;
            }
        }

        /// <summary>
        /// Also used as the target of the incident list's "Show all" button.
        /// </summary>
        protected string ShowAllIncidentsUrl
        {
            get { return ResolveUrl("~/Portal/Pages/Support/Incidents.aspx"); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        protected override HtmlMeta GetBrowserCompatibilityMetaSection()
        {
            return BrowserHelper.BrowserSupportsPasteFromClipboard(HttpContext.Current.Request) ? SupportHelper.GetMetaSectionIeEdge() : null;
        }

        protected override void OnInit(EventArgs e)
        {
            lightSearchPanel.SearchTermCombineType.Visible = false;
            lightSearchPanel.SearchClick += new EventHandler<LighSearchPanelEventArgs>(LightSearchPanelSearchClick);
            base.OnInit(e);
        }
        
        private void LightSearchPanelSearchClick(object sender, LighSearchPanelEventArgs e)
        {
            // instead of display the search results in this page - redirect to expert search page
            var redirectUrl = string.Format("{0}?SearchTerms={1}", ResolveUrl("~/Portal/Pages/Support/KnowledgeBase.aspx"), HttpUtility.UrlEncode(e.SearchTerms));
            // With endResponse true, Response.Redirect ends the request by aborting the thread, so
            // no code after this line or later in the page lifecycle runs.
            Response.Redirect(redirectUrl, true);
        }

        #region Private methods

        private void InitControls()
        {
            InitIncidentsList();
            InitSearchPanel();
            InitSupportQuickStart();
            InitAnnouncements();
        }

        private void InitAnnouncements()
        {
            // The row is shown only when the service catalog configuration enables the
            // announcement ticker.
            annoucementsRow.Visible = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AnnouncementTickerVisible;
        }

        private void InitSupportQuickStart()
        {
            // The table is a dynamic control, so it is regenerated and added on every load,
            // including postbacks.
            quickStartPlaceHolder.Controls.Add(GenerateSupportQuickStart());
        }

        private Control GenerateSupportQuickStart()
        {
            var table = new HtmlTable();
            table.Attributes["class"] = "supportQuickStartMainTable";

            var contentItems = QuickStartHelper.GetSupportQuickStartTabulators();

            GenerateQuickStartControls(table, contentItems);

            return table;
        }

        private void GenerateQuickStartControls(HtmlTable table, SPS.BizLayer.Common.Tabulators.TabulatorInfo[] contentItems)
        {
            // With no tabulators the table is returned with no rows.
            if (contentItems == null || contentItems.Length == 0)
                return;

            // Sorts the array in place using the element type's default comparison, so the
            // caller's array order changes too.
            Array.Sort(contentItems);

            int rowCount;
            // Two tiles per row, rounded up: 5 items give (5+1)/2 = 3 rows, 4 items give 2 rows.
            if (contentItems.Length % 2 == 1)
            {
                rowCount = (contentItems.Length + 1) / 2;
            }
            else
            {
                rowCount = contentItems.Length / 2;
            }

            int itemIndex = 0;
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                var row = new HtmlTableRow();
                table.Rows.Add(row);

                var cell = new HtmlTableCell();
                row.Cells.Add(cell);
                cell.Attributes.Add("class", "supportQuickStartCellContainer");


                if (itemIndex < contentItems.Length)
                {
                    var qs = QuickStartHelper.GenerateQuickStartControl(this.Page, contentItems[itemIndex]);
                    // Each tile is stretched to the full cell height.
                    qs.Height = new Unit("100%");
                    cell.Controls.Add(qs);
                    itemIndex++;
                }


                // The second cell is added even when no item is left, so with 5 items the third
                // row holds item 5 and an empty cell, keeping every row two columns wide.
                cell = new HtmlTableCell();
                row.Cells.Add(cell);
                cell.Attributes.Add("class", "supportQuickStartCellContainer");
                if (itemIndex < contentItems.Length)
                {
                    var qs = QuickStartHelper.GenerateQuickStartControl(this.Page, contentItems[itemIndex]);
                    qs.Height = new Unit("100%");
                    cell.Controls.Add(qs);
                    itemIndex++;
                }
            }
        }

        private string GetExpertSearchHtml()
        {
            string expertSearchUrl = ResolveUrl("~/Portal/Pages/Support/KnowledgeBase.aspx");
            string expertSearchTemplate = GetPageString("OrUseExpertSearch");
            string searchLinkHtml = string.Format("<a href=\"{0}\">{1}</a>", expertSearchUrl, GetPageString("ExpertSearch"));

            // The OrUseExpertSearch resource is a format string whose {0} receives the anchor; the
            // anchor text comes from the ExpertSearch resource and links to KnowledgeBase.aspx.
            return string.Format(expertSearchTemplate, searchLinkHtml);
        }

        private void InitSearchPanel()
        {
            // Knowledge Base tab permissions are enabled, but Knowledge Base box still appears on Portal
            if (!SecurityManager.Instance.IsTabAllowed(Constants.TabulatorId_Support_KnowledgeBase))
            {
                // When the knowledge base tab is not allowed, the search cell is hidden and the
                // report-incident cell spans both columns in its place; the panel is still
                // configured below.
                kbSearchCell.Visible = false;
                reportIncidentCell.ColSpan = 2;
            }


            lightSearchPanel.HeaderTextResourceID = "KBArticlesLigntSearchPanel.Header";
            lightSearchPanel.TextResourceID = "KBArticlesLigntSearchPanel.Text";
            lightSearchPanel.ImageSkinID = "imageKbArticle"; // set image

            lightSearchPanel.BottomHtml = GetExpertSearchHtml();
        }

        private void InitIncidentsList()
        {
            // The incident list's own report panel is turned off; the page holds a separate
            // reportNewIncident control.
            incidentsList.ShowReportIncidentPanel = false;

            string linkText = GRM.GetString(typeof(PortalButton), "Button.ShowAll");
            // The page-size template renders a button with the localized "Show all" text, linking
            // to Incidents.aspx.
            incidentsList.DataBoundControl.PageSizeTemplate = new ButtonTemplate(linkText, ShowAllIncidentsUrl);
            // The list shows at most 10 incidents, with the pager placed above it.
            incidentsList.DataBoundControl.PageSize = 10;
            incidentsList.DataBoundControl.PagerPosition = PagedDataListPagerPosition.Top;
        }
        #endregion
        #endregion
    }
}
