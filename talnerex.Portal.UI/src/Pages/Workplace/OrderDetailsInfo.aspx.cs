/*
 * Backs the order details page: it picks the navigation tab to highlight and builds a one-item
 * breadcrumb captioned with the order's title, both read from the embedded order details control.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
    public class OrderDetails : BasePage
    {
        protected UserControls.OrderDetailsInfo orderDetailsInfo;

        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        /// <summary>
        /// A tab set on the base page wins; otherwise decider views map to the decide homepage tab
        /// and all others to the orders tab.
        /// </summary>
        public override Guid TabulatorId =>
            base.TabulatorId != Guid.Empty ? base.TabulatorId :
                orderDetailsInfo.IsDeciderView ? Constants.TabulatorId_Homepage_Decide :
                    Constants.TabulatorID_Workplace_Orders;

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            var titles = Components.Order.GetOrderTitles(new[] { orderDetailsInfo.OrderID });
            var navItems = new List<NavigationItem>();
            // An order with no title returned still gets a breadcrumb entry, with an empty
            // caption.
            var caption = titles.Length > 0 ? titles[0] : string.Empty;
            navItems.Add(new NavigationItem(Request.Url.ToString(), caption, orderDetailsInfo.OrderID.ToString(), false));
            return navItems;
        }
    }
}
