/*
 * Order approvals page whose tab and filters depend on the OpenThisMonth and ShowAll query values.
 * On a first request without either value, the panel defaults to in-approval orders. Under the
 * orders-overview tab, pre-render switches the list to cost-center decider view with its own core
 * expression. The list's where expression combines an optional current-month filter with the panel
 * clause.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public class ServiceApprovals : BasePage
    {
        protected OrdersOverviewSearchPanel ordersOverviewSearchPanel;
        protected DecideOrdersList decideOrdersList;

        public override Guid TabulatorId
        {
            get
            {
                Guid value = base.TabulatorId;

                // Only when the base supplies no tab: either query value selects the
                // orders-overview tab, and otherwise the decide tab is used.
                if (value == Guid.Empty)
                {
                    // redirect from status bar
                    if (!string.IsNullOrEmpty(Request.QueryString["OpenThisMonth"]) ||
                        !string.IsNullOrEmpty(Request.QueryString["ShowAll"]))
                    {
                        value = Constants.TabulatorId_OrdersOverview;
                    }
                    else
                    {
                        value = Constants.TabulatorId_Homepage_Decide;
                    }
                }
                return value;
            }
        }

        #region Page_PreRender
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            
            // Reading TabulatorId here re-runs the query-string check whenever the base tab is
            // empty.
            if (this.TabulatorId == Constants.TabulatorId_OrdersOverview)
            {
                decideOrdersList.OrdersListControl.IsCostCenterDeciderView = true;
                decideOrdersList.CoreWhereExpression = HomePageHelper.GetCostCenterDecidersOrderWhereExpression();
            }

            decideOrdersList.WhereExpression = this.ComposeWhereExpression();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
            {
                if (string.IsNullOrEmpty(Request.QueryString["ShowAll"]) && string.IsNullOrEmpty(Request.QueryString["OpenThisMonth"]))
                {
                    // by default the filter will be applied for "in approval" state only
                    this.ordersOverviewSearchPanel.SetFilterOrderStateValue(OrderState.InApproval);
                }
            }
        }

        private string ComposeWhereExpression()
        {
            // The month filter applies only on the first request, so a postback filters by the
            // panel clause alone.
            bool hasOpenThisMonth = !IsPostBack && !string.IsNullOrEmpty(Request.QueryString["OpenThisMonth"]);

            List<string> whereItems = new List<string>();

            if (hasOpenThisMonth)
            {
                whereItems.Add(string.Format(@"(T(SPSCommonClassBase).State <> {0})", (int)OrderState.Finished));
                // Year is formatted with four digits and month with two, with day fixed at 01,
                // giving the start of the current UTC month; month 7, for example, becomes "07".
                whereItems.Add(string.Format("SubmittedDate >= #{0:0000}-{1:00}-01 00:00:00#", DateTime.UtcNow.Year, DateTime.UtcNow.Month));
            }

            if (!string.IsNullOrEmpty(this.ordersOverviewSearchPanel.WhereClause))
            {
                whereItems.Add(this.ordersOverviewSearchPanel.WhereClause);
            }

            // Returns an empty string when neither filter applies.
            return string.Join(" AND ", whereItems.ToArray());
        }
        #endregion
    }
}
