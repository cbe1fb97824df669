/*
 * Builds the workplace start page: a tabbed panel with short lists of the user's latest orders,
 * service bookings, hardware and change requests, plus a quick start activity panel and a search
 * box. Tabs are shown according to tab permissions. The indexes of the allowed tabs and the client
 * IDs of the four list containers are emitted as startup script for Workplace.js. Each list shows
 * ten entries with a top pager and a show-all button that leads to its full page, and a search
 * redirects to the workplace search page with the entered terms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Support.UserControls;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Client.Security;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Pages.Workplace
{
    public class Workplace : BasePage
    {
        protected RateDialog rateDialog;
        protected HtmlTableCell searchPanelCell;
        protected LightSearchPanel lightSearchPanel;
        protected HtmlTableCell quickStartCell;
        protected HtmlGenericControl latestOrdersDiv;
        protected OrdersList ordersList;
        protected HtmlGenericControl latestServicesDiv;
        protected ServiceBookingsList serviceBookingsList;
        protected HtmlGenericControl hardwaresDiv;
        protected HardwaresList hardwaresList;
        protected HtmlGenericControl latestChangeRequestsDiv;
        protected ChangesList changeApprovalsList;
        protected talnerex.Portal.UI.Controls.Panel workplacePanel;
        protected talnerex.Portal.UI.Controls.QuickStart myActivities;

        /// <summary>
        /// A tab set on the base page wins; otherwise the workplace tab is used.
        /// </summary>
        public override Guid TabulatorId => base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorId_Workplace;

        protected string ShowAllOrdersUrl
        {
            get { return ResolveUrl("~/Portal/Pages/Workplace/Orders.aspx"); }
        }

        protected string ShowAllServicesUrl
        {
            get { return ResolveUrl("~/Portal/Pages/Workplace/Services.aspx"); }
        }

        protected string ShowAllHardwaresUrl
        {
            get { return ResolveUrl("~/Portal/Pages/Workplace/Hardware.aspx"); }
        }

        protected string ShowAllChangesUrl
        {
            get { return ResolveUrl("~/Portal/Pages/Workplace/Changes.aspx"); }
        }


        #region Page event handlers

        /// <summary>
        /// Controls are set up on every load, postbacks included, after the base load has run.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        protected override void OnInit(EventArgs e)
        {
            // The term combine option is hidden on this page, and searches are routed through the
            // handler below.
            lightSearchPanel.SearchTermCombineType.Visible = false;

            lightSearchPanel.SearchClick += LightSearchPanelSearchClick;
            base.OnInit(e);
        }

        private void LightSearchPanelSearchClick(object sender, LighSearchPanelEventArgs e)
        {
            // Terms are URL-encoded into the SearchTerms parameter. Passing true ends the current
            // response after the redirect, so nothing else on this page runs.
            var url = string.Format(
                "{0}?SearchTerms={1}",
                ResolveUrl("~/Portal/Pages/Workplace/WorkplaceSearch.aspx"),
                Server.UrlEncode(e.SearchTerms));

            Response.Redirect(url, true);
        }

        #endregion Page event handlers

        #region Init controls

        protected void InitControls()
        {
            InitWorkplacePanel();
            InitDataList();
            InitMyActivities();
            InitSearchPanel();
        }

        private void InitSearchPanel()
        {
            lightSearchPanel.HeaderTextResourceID = "WorkplaceSearchPanel.Header";
            lightSearchPanel.TextResourceID = "WorkplaceSearchPanel.Text";
        }

        private void InitWorkplacePanel()
        {
            // Each allowed tab adds its caption and its fixed index (orders 0, services 1,
            // hardware 2, change requests 3), so the indexes keep gaps for denied tabs: with only
            // orders and hardware allowed, Tabs is [LatestOrders, Hardware] and the script gets
            // [0,2].
            var tabIndexes = new List<string>();
            var tabSources = new List<string>();

            var tabulatorSecurity = SecurityManager.Instance;
            if (tabulatorSecurity.IsTabAllowed(Constants.TabulatorID_Workplace_Orders))
            {
                tabSources.Add(GetPageString("LatestOrders"));
                tabIndexes.Add("0");
            }
            if (tabulatorSecurity.IsTabAllowed(Constants.TabulatorId_Workplace_Services))
            {
                tabSources.Add(GetPageString("LatestServices"));
                tabIndexes.Add("1");
            }
            if (tabulatorSecurity.IsTabAllowed(Constants.TabulatorID_Workplace_Hardware))
            {
                tabSources.Add(GetPageString("Hardware"));
                tabIndexes.Add("2");
            }
            if (tabulatorSecurity.IsTabAllowed(Constants.Tabulator_Workplace_MyChangeRequests))
            {
                tabSources.Add(GetPageString("ChangeRequests"));
                tabIndexes.Add("3");
            }

            workplacePanel.Tabs = tabSources.ToArray();
            // With no allowed tab the whole panel is hidden, yet the script below still registers
            // an empty array.
            workplacePanel.Visible = tabSources.Count > 0;

            RegisterAvailableTabsJS(tabIndexes.ToArray());
        }

        private void RegisterAvailableTabsJS(string[] availableTabs)
        {
            // Indexes are written unquoted, so the client sees a numeric array such as var
            // AvailableWorkplaceTabs = [0,2];.
            var script = string.Format("var AvailableWorkplaceTabs = [{0}];", string.Join(",", availableTabs));
            PageHelper.RegisterStartupJS(Page, "AvailableWorkplaceTabs", script);
        }

        private void InitDataList()
        {
            // Every list gets the same show-all button text, and each button points at its own
            // full-list page.
            var showAllButtonText = GRM.GetString(typeof(PortalButton), "Button.ShowAll");
            ordersList.DataList.PageSizeTemplate = new talnerex.Portal.UI.Components.ButtonTemplate(
                showAllButtonText,
                ShowAllOrdersUrl);
            serviceBookingsList.DataList.PageSizeTemplate = new talnerex.Portal.UI.Components.ButtonTemplate(
                showAllButtonText,
                ShowAllServicesUrl);
            hardwaresList.DataList.PageSizeTemplate = new talnerex.Portal.UI.Components.ButtonTemplate(
                showAllButtonText,
                ShowAllHardwaresUrl);
            changeApprovalsList.DataList.PageSizeTemplate = new talnerex.Portal.UI.Components.ButtonTemplate(
                showAllButtonText,
                ShowAllChangesUrl);

            // All four lists show ten entries per page.
            var entriesPerPage = 10;
            ordersList.DataList.PageSize = entriesPerPage;
            serviceBookingsList.DataList.PageSize = entriesPerPage;
            hardwaresList.DataList.PageSize = entriesPerPage;
            changeApprovalsList.DataList.PageSize = entriesPerPage;

            var pagerPos = PagedDataListPagerPosition.Top;
            ordersList.DataList.PagerPosition = pagerPos;
            hardwaresList.DataList.PagerPosition = pagerPos;
            serviceBookingsList.DataList.PagerPosition = pagerPos;
            changeApprovalsList.DataList.PagerPosition = pagerPos;

            // For filters, orders use the standard order expression, bookings are built for the
            // current user's id, and change requests use the requestor-or-recipient expression;
            // the hardware list gets no where expression here.
            var userID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            ordersList.WhereExpression = WorkplaceHelper.GetBasicOrderWhereExpression();
            serviceBookingsList.WhereExpression =
                    Portal.Client.Common.OrderHelper.GetConsumersBasicServiceBookingWhereExpression(
                        new[] { userID }, false);
            changeApprovalsList.WhereExpression =
                WorkplaceHelper.GetChangesCurrentUserIsRequestorOrRecipientWhereExpression();
        }

        private void InitMyActivities()
        {
            // Without permission for the activity tab, the quick start cell is hidden and the
            // search cell is widened to two columns to fill its place.
            if (SecurityManager.Instance.IsTabAllowed(
                Constants.TabulatorId_QuickStart_MyActivity))
            {
                myActivities.DataSource = QuickStartHelper.GenerateQuickStartMyActivityItems(Page, true);
                myActivities.HeaderTextResourceID = "MyActivitiesPanel.Header";
                myActivities.ImageUrl = ResolveUrl("~/Images/Icons/64x64/preferences.png");
                myActivities.Description = GetPageString("MyActivitiesDescription");
            }
            else
            {
                quickStartCell.Visible = false;
                searchPanelCell.ColSpan = 2;
            }
        }

        #endregion Init controls

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(Page, "~/Portal/Pages/Workplace/Workplace.js");

            // Passes the rendered client IDs of the four list containers to Workplace.js as global
            // variables.
            var startupJS = string.Format(
                "var latestOrdersDivID = '{0}'; var latestServicesDivID = '{1}'; var hardwaresDivID = '{2}'; var changeRequestsDivID = '{3}';",
                latestOrdersDiv.ClientID,
                latestServicesDiv.ClientID,
                hardwaresDiv.ClientID,
                latestChangeRequestsDiv.ClientID);

            PageHelper.RegisterStartupJS(Page, "WorkplaceVariables", startupJS);
        }
    }
}
