/*
 * Hosts the orders page: at each pre-render it joins the standard order filter with the filter
 * control's current clause and hands the result to the orders list, then sets the panel header
 * from page resources.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Workplace.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Security;

namespace talnerex.Portal.UI.Pages.Workplace
{
    public class Orders : BasePage
    {
        protected ApproveDeclineOrderPopups approveDeclineOrderPopups;
        protected OrdersFilters ordersFilters;
        protected talnerex.Portal.UI.Controls.Panel ordersPanel;
        protected OrdersList ordersList;

        #region Properties

        public override Guid TabulatorId
        {
            get
            {
                var tabulatorId = base.TabulatorId;
                if (tabulatorId == Guid.Empty)
                {
                    tabulatorId = Constants.TabulatorID_Workplace_Orders;
                }
                return tabulatorId;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// This runs at pre-render, after postback events have been handled, so the list receives
        /// the filters chosen in this request.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            ordersList.WhereExpression = ComposeWhereExpression();
            ordersPanel.HeaderText = GetPageString("OrdersPanel.Header");
            base.OnPreRender(e);
        }

        #endregion

        /// <summary>
        /// The basic expression is always present, and a non-empty filter clause is joined with
        /// AND, giving "B AND F", or just "B" when no filter is set.
        /// </summary>
        private string ComposeWhereExpression()
        {
            var whereExprBuilder = new List<string>();

            whereExprBuilder.Add(WorkplaceHelper.GetBasicOrderWhereExpression());
            if (!string.IsNullOrEmpty(ordersFilters.WhereClause))
            {
                whereExprBuilder.Add(ordersFilters.WhereClause);
            }

            return string.Join(" AND ", whereExprBuilder.ToArray());
        }
    }
}
