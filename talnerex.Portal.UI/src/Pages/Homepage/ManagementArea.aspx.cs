/*
 * Builds the management area start page with two paged order lists shown as tabs, a light search
 * panel and a quick-start overview of activities. OnInit wires the search click, and OnLoad then
 * calls InitControls, which sets the panel tab captions, the filters and paging of both lists, the
 * search panel texts and the activities overview. Both lists share the cost center decider filter;
 * the highest orders list also limits it to the current UTC month and sorts by amount. A search
 * leaves this page for ServicesOverview, and RegisterScripts hands the client IDs of the two list
 * divs to ManagementArea.js.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using Panel = talnerex.Portal.UI.Controls.Panel;
using talnerex.Portal.UI.Pages.Workplace;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Pages.Homepage
{
	/// <summary>
	/// Summary description for ManagementArea.
	/// </summary>
	public class ManagementArea : BasePage
    {
        /// <summary>
        /// The client IDs of these two divs are written into startup script in RegisterScripts, so
        /// their IDs must stay stable for ManagementArea.js.
        /// </summary>
        protected HtmlGenericControl latestOrdersDiv;
        protected HtmlGenericControl highestOrdersDiv;
        protected OrdersList latestOrdersList;
        protected OrdersList highestOrdersList;
        protected Panel managementAreaPanel;
        protected LightSearchPanel lightSearchPanel;
        protected QuickStart activitiesOverview;

        /// <summary>
        /// Identifies this page as the management area tab.
        /// </summary>
        public override Guid TabulatorId
        {
            get
            {
                return Constants.TabulatorId_ManagementArea;
            }
        }

		#region Properties

        protected string ShowAllOrdersUrl
        {
            get
            {
                // Links to ServiceApprovals with the orders overview tab, which enables the cost
                // center decider view there.
                var returnUrl = string.Format("{0}?TabulatorID={1}", this.ResolveUrl("~/Portal/Pages/HomePage/ServiceApprovals.aspx"), Constants.TabulatorId_OrdersOverview);
                return returnUrl;
            }
        }

        #endregion

		#region Page Events

        protected override void OnInit(EventArgs e)
        {
            // The combine type selector is hidden, so a search here sends only the terms in the
            // redirect. The handler is attached on every request before base.OnInit, so a posted
            // search click finds it.
            lightSearchPanel.SearchTermCombineType.Visible = false;
            lightSearchPanel.SearchClick += LightSearchPanelSearchClick;
            base.OnInit(e);
        }

		protected override void  OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			InitControls();
		}

        void LightSearchPanelSearchClick(object sender, LighSearchPanelEventArgs e)
        {
            // The search terms are URL-encoded so characters such as & or spaces survive in the
            // query string.
            string navUrl =
                String.Format("{0}?SearchTerms={1}",
                              this.ResolveUrl("~/Portal/Pages/HomePage/ServicesOverview.aspx"), HttpUtility.UrlEncode(e.SearchTerms));
            // The true argument ends the response, so nothing after the redirect runs.
            Response.Redirect(navUrl, true);
        }
        #endregion

        protected void InitControls()
        {
            this.InitManagementPanel();
            this.InitDataLists();
            this.InitSearchPanel();
            this.InitActivitiesOverview();
        }

        private void InitActivitiesOverview()
        {
            // The overview items are generated from this page and replace the data source on each
            // load.
            this.activitiesOverview.DataSource = QuickStartHelper.GenerateQuickStartActivityOverviewItems(this.Page);

            this.activitiesOverview.HeaderTextResourceID = "ActivitiesOverviewPanel.Header";
            this.activitiesOverview.ImageUrl = this.ResolveUrl("~/Images/Icons/64x64/preferences.png");
            this.activitiesOverview.Description = this.GetPageString("ActivitiesOverviewDescription");
        }

        private void InitDataLists()
        {
            // Both lists show 10 rows, and a "show all" button links to the full overview.
            int pageSize = 10;

            this.latestOrdersList.DataList.PageSize = pageSize;
            this.highestOrdersList.DataList.PageSize = pageSize;
            // Both lists get the same button text and target URL, so each "show all" leads to the
            // same orders overview.
            var showAllText = GRM.GetString(typeof(PortalButton), "Button.ShowAll");
            this.latestOrdersList.DataList.PageSizeTemplate = new ButtonTemplate(showAllText, this.ShowAllOrdersUrl);
            this.highestOrdersList.DataList.PageSizeTemplate = new ButtonTemplate(showAllText, this.ShowAllOrdersUrl);
            // The chained assignment puts the pager at the bottom of both lists.
            this.latestOrdersList.DataList.PagerPosition = this.highestOrdersList.DataList.PagerPosition = PagedDataListPagerPosition.Bottom;

            this.latestOrdersList.DataList.EmptyListMessageResourceID = this.highestOrdersList.DataList.EmptyListMessageResourceID = "OrdersOverview_EmptyList";

            // The latest orders list uses the decider filter alone, with no date bound and no
            // explicit sort.
            this.latestOrdersList.WhereExpression = HomePageHelper.GetCostCenterDecidersOrderWhereExpression();
            this.highestOrdersList.WhereExpression = this.GetHighestOrdersWhereExpression();
            // The highest orders list sorts by total amount, largest first, within the current
            // month.
            this.highestOrdersList.OrderBy = new string[] { "OrderTotalAmount", "DESC" };            
        }

        /// <summary>
        /// The year is padded to four digits and the month to two, so month 3 gives "-03-01". Year
        /// and month come from two separate reads of DateTime.UtcNow.
        /// </summary>
        private string GetHighestOrdersWhereExpression()
        {
            // Cost center orders submitted since the first day of the current UTC month.
            var whereItems = new System.Collections.Generic.List<string>() { HomePageHelper.GetCostCenterDecidersOrderWhereExpression(), string.Format("SubmittedDate >= #{0:0000}-{1:00}-01 00:00:00#", DateTime.UtcNow.Year, DateTime.UtcNow.Month) };
            return string.Join(" AND ", whereItems.ToArray());
        }

        private void InitManagementPanel()
        {
            // The tab captions come from page resources, with latest orders first and highest
            // orders second.
            this.managementAreaPanel.Tabs = new[] { GetPageString("LatestOrders"), GetPageString("HighestOrders") };
        }

        private void InitSearchPanel()
        {
            this.lightSearchPanel.HeaderTextResourceID = "ServicesOverviewLightSearchPanel.Header";
            this.lightSearchPanel.TextResourceID = "ServicesOverviewLightSearchPanel.Text";
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // The script include must be registered before the startup script that defines the div
            // ID variables it reads.
            PageHelper.RegisterClientScriptInclude(this.Page, "~/Portal/Pages/Homepage/ManagementArea.js");

            // Passes the div client IDs to ManagementArea.js as global variables.
            var startupJS = string.Format("var latestOrdersDivID = '{0}'; var highestOrdersDivID = '{1}';", latestOrdersDiv.ClientID, highestOrdersDiv.ClientID);
            PageHelper.RegisterStartupJS(this.Page, "ManagementAreaStartupJS", startupJS);
        }
    }
}
