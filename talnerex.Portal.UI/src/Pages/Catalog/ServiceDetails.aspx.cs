using System;
using System.Collections.Generic;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Catalog
{
    /// <summary>
    /// Details page of one catalog service (ServiceID, optionally a part of ParentServiceID), of a
    /// shopping cart item (ShoppingCartItemID) or of a booked service (BookingID); the catalog, the
    /// shopping cart and the booking lists link here.
    /// </summary>
    public class ServiceDetails : BasePage
    {
        protected ServiceDetailsItems serviceDetailsItems;

        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        /// <summary>
        /// The tabulator given in the link, else the catalog.
        /// </summary>
        public override Guid TabulatorId
        {
            get { return base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorId_Catalog; }
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            return new List<NavigationItem> { new NavigationItem(Request.Url.ToString(), serviceDetailsItems.ServiceName, serviceDetailsItems.ServiceID.ToString(), false) };
        }
    }
}
