/*
 * Instance facade over static order operations. Cancelling orders and bookings and preparing a
 * rebooking go to Order, and fetching bookings goes to BookingsRequest; each call passes its
 * arguments and result through unchanged.
 */
using System;
using talnerex.Portal.BizLayer.Components;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace talnerex.Portal.BizLayer.OrderProcessing
{
    public class OrderComponent
    {
        public void CancelOrders(Guid[] ordersId)
        {
            Order.CancelOrders(ordersId);
        }


        public void CancelBookings(Guid[] bookingsId)
        {
            talnerex.Portal.BizLayer.Components.Order.CancelBookings(bookingsId);
        }

        public BookingsResponseInfo GetBookings(BookingsRequestInfo bookingsRequestInfo)
        {
            return BookingsRequest.GetBookings(bookingsRequestInfo);

        }

        /// <summary>
        /// The nullable userID is handed on as it is; Order decides what null means.
        /// </summary>
        public Guid[] PrepareRebookBookings(Guid[] bookingObjectIds, Guid? userID)
        {
            return Order.PrepareRebookBookings(bookingObjectIds, userID);
        }
    }
}
