/*
 * Shows the cost center decider order list with a filter that the user can change in a search
 * panel. In PreRender the page presets the panel's state filter to InApproval on the first
 * request, then gives the list a fixed decider filter plus an expression built from the request
 * and the panel. ComposeWhereExpression joins its parts with AND, and an OpenThisMonth query value
 * adds a not-finished state and current-month bound only on the first request.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;
using OrdersList = talnerex.Portal.UI.Pages.Homepage.UserControls.DecideOrdersList;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public class OrdersOverview : BasePage
    {
        protected OrdersList decideOrdersList;
        protected OrdersOverviewSearchPanel ordersOverviewSearchPanel;

        public override Guid TabulatorId
        {
            get
            {
                return Constants.TabulatorId_OrdersOverview;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (!IsPostBack)
            {
                // by default the filter will be applied for "in approval" state only
                this.ordersOverviewSearchPanel.SetFilterOrderStateValue(OrderState.InApproval);
            }
            // CoreWhereExpression holds the decider filter on its own, apart from the
            // WhereExpression that changes with the search panel.
            decideOrdersList.CoreWhereExpression = HomePageHelper.GetCostCenterDecidersOrderWhereExpression();
            // This runs after the InApproval preset, so the panel's WhereClause is read only once
            // that preset is in place.
            decideOrdersList.WhereExpression = this.ComposeWhereExpression();
            base.OnPreRender(e);
        }

        private string ComposeWhereExpression()
        {
            // The OpenThisMonth filter applies only on the first request.
            bool hasOpenThisMonth = !IsPostBack && !string.IsNullOrEmpty(Request.QueryString["OpenThisMonth"]);

            List<string> whereItems = new List<string>();

            if (hasOpenThisMonth)
            {
                whereItems.Add(string.Format(@"(T(SPSCommonClassBase).State <> {0})", (int)OrderState.Finished));
                whereItems.Add(string.Format("SubmittedDate >= #{0:0000}-{1:00}-01 00:00:00#", DateTime.UtcNow.Year, DateTime.UtcNow.Month));
            }

            if (!string.IsNullOrEmpty(this.ordersOverviewSearchPanel.WhereClause))
            {
                whereItems.Add(this.ordersOverviewSearchPanel.WhereClause);
            }

            // When no filter applies, the joined result is an empty string.
            return string.Join(" AND ", whereItems.ToArray());
        }
    }
}
