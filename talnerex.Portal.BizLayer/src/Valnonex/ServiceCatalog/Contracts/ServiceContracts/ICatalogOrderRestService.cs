/*
 * Declares the WCF service contract through which REST clients page through bookings and orders,
 * check which services a cart's bookings exclude or require, prepare and create install and
 * uninstall orders, remind order deciders and rate bookings.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.ServiceContracts
{
    /// <summary>
    /// The order service as the portal's REST clients see it.
    /// </summary>
    [ServiceContract]
    public interface ICatalogOrderRestService
    {
        [OperationContract]
        BookingsResponseInfo GetBookings(BookingsRequestInfo bookingsRequestInfo);

        /// <summary>
        /// Takes the bookings to check together with the ordering user and the shopping cart
        /// object; GetRequiredServices below takes the same arguments and returns the same response
        /// type.
        /// </summary>
        [OperationContract]
        DependentServiceResponse GetExcludedServices(BookingTargetInfo[] serviceBookings, Guid orderUserID, Guid shoppingCartObjectID);

        [OperationContract]
        DependentServiceResponse GetRequiredServices(BookingTargetInfo[] serviceBookings, Guid orderUserID, Guid shoppingCartObjectID);

        [OperationContract]
        Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired(RelatedBookingsRequestInfo requestInfo);

        [OperationContract]
        Guid[] PrepareUninstallBookings(RelatedBookingsRequestInfo relatedBookingsRequest);

        [OperationContract]
        Guid CreateOrderFromShoppingCart(OrderInfo info);

        [OperationContract]
        Guid CreateUninstallOrder(UninstallOrderInfo uninstallOrderInfo);

        [OperationContract]
        void RemindOrderDeciders(RequestOrderOperation info);

        [OperationContract]
        void RateBooking(talnerex.SPS.Contracts.ServiceManager.DataContracts.RatingInfo info);

        /// <summary>
        /// Returns one page of orders with TotalCount of all matches; GetUserDecideOrderList takes
        /// the same request type and returns the same shape.
        /// </summary>
        [OperationContract]
        OrdersResponseInfo GetUserOrdersList(OrdersRequestInfo ordersRequestInfo);

        [OperationContract]
        OrdersResponseInfo GetUserDecideOrderList(OrdersRequestInfo orderRequestInfo);
    }
}
