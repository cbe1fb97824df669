using System;
using System.Collections.Generic;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
    /// <summary>
    /// Details page for one booking (BookingID), linked from the booking and order lists of the
    /// workplace and of the decider view.
    /// </summary>
    public class BookingDetails : BasePage
    {
        protected UserControls.BookingDetailsInfo bookingDetailsInfo;

        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        /// <summary>
        /// The tabulator given in the link, else the decide tab for the decider view and the
        /// workplace services for all else.
        /// </summary>
        public override Guid TabulatorId =>
            base.TabulatorId != Guid.Empty ? base.TabulatorId :
                bookingDetailsInfo.IsDeciderView ? Constants.TabulatorId_Homepage_Decide :
                    Constants.TabulatorId_Workplace_Services;

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            var row = bookingDetailsInfo.BookingDataTable != null && bookingDetailsInfo.BookingDataTable.Rows.Count == 1 ? bookingDetailsInfo.BookingDataTable.Rows[0] : null;
            var caption = row != null ? row["Booking"].ToString() : string.Empty;
            return new List<NavigationItem> { new NavigationItem(Request.Url.ToString(), caption, bookingDetailsInfo.BookingID.ToString(), false) };
        }
    }
}
