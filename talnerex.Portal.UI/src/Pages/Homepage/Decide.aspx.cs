/*
 * Drives the approver's "Decide" homepage, which shows service approvals and change approvals as
 * two tabs of one panel. OnInit hooks both lists' DataBinding to a shared handler, sets up the
 * change list and subscribes to the search panel. OnLoad then shows only the tabs and panels the
 * security manager allows and publishes the allowed tab indices to client script. OnPreRender sets
 * the orders list's filter from the query string. Searching does not filter in place but redirects
 * to a separate search page that carries the current tab id.
 */
using System;
using System.Collections.Generic;

using talnerex.Portal.UI.Utility;

using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.SPS.BizLayer.Client.Security;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Components;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.UserControls;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public partial class Decide : BasePage
    {
        public override Guid TabulatorId
        {
            get 
            {
                // A tab id already resolved by the base page wins; the query string is only
                // consulted when the base returns Guid.Empty.
                Guid result = base.TabulatorId;
                if (result != Guid.Empty)
                    return result;

                // The negated AND is true when either parameter is non-empty, so ?ShowAll=1 or
                // ?OpenThisMonth=x both select the orders overview tab, while a plain request
                // selects the Decide tab.
                if (!(String.IsNullOrEmpty(Request.QueryString["OpenThisMonth"])
                    && String.IsNullOrEmpty(Request.QueryString["ShowAll"])))
                {
                    result = Constants.TabulatorId_OrdersOverview;
                }
                else
                {
                    result = Constants.TabulatorId_Homepage_Decide;
                }
                return result;
            }
        }


        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.ordersList.WhereExpression = ComposeWhereExpression();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        protected override void OnInit(EventArgs e)
        {
            // register to the applications of the Orders list, 
            // in order to check if there are Services or Changes to show in 
            // each of the two tabs.
            this.ordersList.OrdersListControl.DataBoundControl.DataBinding += new EventHandler(OrderList_DataBinding);
            // Both lists share one handler, so the tab choice is re-evaluated whenever either list
            // binds, whichever binds last.
            this.changeApprovalsListControl.DataList.DataBinding += new EventHandler(OrderList_DataBinding);
            this.changeApprovalsListControl.ShowCheckBoxes = true;
            this.changeApprovalsListControl.IsDeciderView = true;

            lightSearchPanel.SearchClick += new EventHandler<LighSearchPanelEventArgs>(lightSearchPanel_SearchClick);

            base.OnInit(e);
        }

        /// <summary>
        /// Builds the DecideSearch URL from the current TabulatorId, appends the encoded terms, and
        /// ends the response, so nothing after the redirect runs for this request.
        /// </summary>
        private void lightSearchPanel_SearchClick(object sender, LighSearchPanelEventArgs e)
        {
            // LightSearchPanel.SearchClick event occured.
            // Redirect to the appropriate page with the specified where conditions
            String url = String.Format(
                "{0}&SearchTerms={1}",
                ResolveUrl(
                    String.Format("~/Portal/Pages/Homepage/DecideSearch.aspx?TabulatorID={0}", TabulatorId)),
                // Use escape, so that characters like ? and & are not a problem
                Server.UrlEncode(e.SearchTerms));
            Response.Redirect(url, true);
        }

        /// <param name="sender">May be ChandeApprovalsList or this.ordersList.OrdersListControl.DataBoundControl control.</param>
        private void OrderList_DataBinding(object sender, EventArgs e)
        {
            // Runs only on the first request, so a tab the user picks later is not overridden on
            // postback.
            if (!Page.IsPostBack)
            {
                // Switches to index 1, the change approvals tab, only when changes exist and there
                // are no orders; otherwise the panel keeps its default tab.
                if ((this.changeApprovalsListControl.DataList.DataSourceCount > 0)
                    && (ordersList.OrdersListControl.DataBoundControl.DataSourceCount == 0))
                {
                    decidePanel.SelectedTabIndex = 1;
                }
            }
        }

        private string ComposeWhereExpression()
        {
            // The month filter applies only to the initial GET; any postback drops it even if the
            // query string still carries OpenThisMonth.
            bool doShowOpenThisMonth = ((!Page.IsPostBack) 
                                        && (!string.IsNullOrEmpty(Request.QueryString["OpenThisMonth"])));

            List<string> whereExpressions = new List<string>();
            if (doShowOpenThisMonth)
            {
                whereExpressions.Add(
                    string.Format("(T(SPSCommonClassBase).State <> {0})", 1049)); // show not done
                // Builds the first day of the current UTC month at midnight, with the year padded
                // to four digits and the month to two, so month 3 renders as 03.
                whereExpressions.Add(String.Format(
                    "(SubmittedDate >= #{0:0000}-{1:00}-01 00:00:00#)",
                    DateTime.UtcNow.Year,
                    DateTime.UtcNow.Month));
             }

            // ShowAll must parse to exactly 1; a missing or non-numeric value falls back to 0 and
            // selects the open-approvals clause.
            bool doShowAll = ConvertHelper.ParseInt(Request.QueryString["ShowAll"],0) == 1;
            if (doShowAll)
            {
                whereExpressions.Add("EXISTS(" + Order.GetOrdersWithCurrentUserAssignedApprovalsExpression() + ")");
            }
            else
            {
                whereExpressions.Add("EXISTS(" + Order.GetOrderOpennedApprovalsExpressions() + ")");
            }
            // One EXISTS clause is always added, so the result is never empty and the optional
            // month terms are ANDed in front of it.
            return String.Join(" AND ", whereExpressions.ToArray());
        }

        protected void InitControls()
        {
            // The tabs are set up before the lists and side panels; InitDecidePanel also decides
            // whether the whole panel is visible.
            InitDecidePanel();
            InitDataList();
            InitMyActivities();
            InitSearchPanel();
        }

        private void InitSearchPanel()
        {
            // the search is a global search, and search only for orders.
            this.lightSearchPanel.SearchTermCombineType.Visible=false;
            this.lightSearchPanel.HeaderTextResourceID = "DecideSearchPanel.Header";
            this.lightSearchPanel.TextResourceID = "DecideSearchPanel.Text";
        }

        private void InitDecidePanel()
        {
            List<string> items = new List<string>();
            List<string> panelTabs = new List<string>();

            // Tabs are appended in a fixed order, and items records each tab's fixed index ("0" or
            // "1") so client script can identify it even when only one tab is shown.
            if (SecurityManager.Instance.IsTabAllowed(Constants.TabulatorId_Decide_ServiceApprovals))
            {
                panelTabs.Add(GetPageString("ServiceApprovals"));
                items.Add("0");
            }
            if (SecurityManager.Instance.IsTabAllowed(Constants.TabulatorId_Decide_ChangeApprovals))
            {
                panelTabs.Add(GetPageString("ChangeApprovals"));
                items.Add("1");
            }

            this.decidePanel.Tabs = panelTabs.ToArray();
            // The panel is hidden when the user may see neither tab.
            this.decidePanel.Visible = panelTabs.Count > 0;

            RegisterAvailableTabsJS(items.ToArray());
        }

        private void RegisterAvailableTabsJS(String[] availableTabs)
        {
            // With both tabs allowed this emits "var AvailableDecideTabs = [0,1];", and with none
            // it emits an empty array.
            string script = String.Format("var AvailableDecideTabs = [{0}];", String.Join(",", availableTabs));
            PageHelper.RegisterStartupJS(this.Page, "AvailableDecideTabs", script);
        }

        private void InitDataList()
        {
            int itemsPerPage = 10;
            changeApprovalsListControl.DataList.PageSize = itemsPerPage;
        }

        private void InitMyActivities()
        {
            // Without the My Activity permission the quick-start cell is hidden and the search
            // cell spans both columns to fill the row.
            if (SecurityManager.Instance.IsTabAllowed(Constants.TabulatorId_QuickStart_MyActivity))
            {
                this.myActivities.DataSource = QuickStartHelper.GenerateQuickStartMyActivityItems(this.Page, false);
                this.myActivities.HeaderTextResourceID = "MyActivitiesPanel.Header";
                this.myActivities.ImageUrl = ResolveUrl("~/Images/Icons/64x64/preferences.png");
                this.myActivities.Description = GetPageString("MyActivitiesDescription");
            }
            else
            {
                quickStartCell.Visible = false;
                searchPanelCell.ColSpan = 2; 
            }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(this.Page, "~/Portal/Pages/Homepage/Decide.js");

            // Gives Decide.js the rendered client ids of the two list containers so it can show or
            // hide them by tab.
            String startupJavaScript = String.Format("var serviceApprovalDivID = '{0}'; var changeApprovalDivID = '{1}';",
                serviceApprovalsDiv.ClientID, changeApprovalsDiv.ClientID);
            PageHelper.RegisterStartupJS(this.Page, "DecideVariables", startupJavaScript);
        }


    }
}
