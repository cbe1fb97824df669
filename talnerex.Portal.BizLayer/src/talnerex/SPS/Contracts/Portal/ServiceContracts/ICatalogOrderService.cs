/*
 * Declares the portal's order operations as a contract that callers code against without seeing
 * its implementation. Many operations come in two forms: separate positional arguments, or one
 * request object that bundles them, as with RecalculateOrder, GetOrderDetails, GetUserOrdersList
 * and FinishApprovalForOrders. The AdjustmentOrderInfo using alias fixes that name to the type in
 * talnerex.SPS.Contracts.Portal, so it does not resolve through the imported namespaces. Most
 * operations that target a single booking return bool where their order-level counterparts return
 * void.
 */
using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using AdjustmentOrderInfo = talnerex.SPS.Contracts.Portal.AdjustmentOrderInfo;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// Portal order operations (create, decide, withdraw, rate, cancel orders and bookings, their
    /// progress and costs); implemented by talnerex.Portal.BizLayer.Services.OrderService.
    /// </summary>
    public interface ICatalogOrderService
    {
        /// <summary>
        /// This returns one pair per key Guid. additionalWhereClause is passed as raw text, so its
        /// syntax is whatever the implementation expects.
        /// </summary>
        KeyValuePair<Guid, ServiceRequiredServicesInfo>[] GetMissingRequiredServices(Guid[] serviceIDs, Guid orderRecipient, string additionalWhereClause);
        /// <summary>
        /// Unlike GetMissingRequiredServices, this pairs each Guid only with bare Guid arrays and
        /// takes no filter text.
        /// </summary>
        KeyValuePair<Guid, Guid[]>[] GetDirectRequiredServices(Guid[] serviceIDs, Guid orderRecipient);
        Guid CreateOrderFromShoppingCart(OrderInfo info);
        Guid CreateInstallationOrder(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos);
        Guid CreateInstallationOrder(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos, bool automaticApproval);
        Guid CreateUninstallOrder(UninstallOrderInfo uninstallOrderInfo);
        /// <summary>
        /// The request/response form of repair ordering. The two overloads below take positional
        /// arguments and return only the new order's Guid.
        /// </summary>
        RepairOrderResponse CreateRepairOrder(RepairOrderRequest orderRequest);
        Guid CreateRepairOrder(OrderInfo info, Guid[] bookingIds);
        Guid CreateRepairOrder(OrderInfo info, Guid[] bookingIds, bool automaticApproval);
        /// <summary>
        /// Adjustment orders return an array of Guids rather than a single Guid like the other
        /// Create methods. The overload with useUninstallWithoutApproval adds one flag to the five
        /// positional arguments.
        /// </summary>
        Guid[] CreateAdjustmentOrder(AdjustmentOrderInfo adjustmentOrder);
        Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser, bool installBookingApproved, bool uninstallBookingApproved);
        Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser, bool installBookingApproved, bool uninstallBookingApproved, bool useUninstallWithoutApproval);
        Guid[] PrepareRebookBookings(Guid[] bookingObjectIds);
        OrderCostsInfo RecalculateOrder(Guid orderId);
        OrderCostsInfo RecalculateOrder(RecalculateOrderInfo recalculateOrderInfo);
        OrderCostsInfo CalculateCosts(CalculationInfo[] infoList);
        /// <summary>
        /// This overload reports its outcome as a bool. The overload that also takes orderObjectId
        /// returns nothing.
        /// </summary>
        bool UpdateServiceBookingOrderAmount(Guid serviceBookingID, int orderAmount);
        void UpdateServiceBookingOrderAmount(Guid serviceBookingID, int orderAmount, Guid orderObjectId);
        void WithdrawOrder(RequestOrderOperation info);
        /// <summary>
        /// Booking-level withdraw, accept and deny return bool, while WithdrawOrder, AcceptOrder
        /// and DenyOrder return void.
        /// </summary>
        bool WithdrawBooking(RequestOrderOperation info);
        void AcceptOrder(RatingInfo info);
        void DenyOrder(RatingInfo info);
        bool AcceptBooking(RatingInfo info);
        bool DenyBooking(RatingInfo info);
        void RateBooking(RatingInfo info);
        void RemindOrderDeciders(RequestOrderOperation info);
        Dictionary<Guid, string> GetUserServicesExcludingForService(Guid[] serviceIDs, Guid[] orderRecipients);
        ComputerTargetInfo GetComputerTargetInfo(RequestTargetInfo info);
        AccountTargetInfo GetAccountTargetInfo(RequestTargetInfo info);
        MobileTargetInfo GetMobileTargetInfo(RequestTargetInfo info);
        void CancelOrders(Guid[] ordersId);
        void CancelBookings(Guid[] bookingsId);
        void FinishApprovalForOrders(Guid[] ordersId);
        void FinishApprovalForOrders(FinishOrderApprovalInfo orderApprovalInfo);
        List<ServiceBookingInfo> GetOrderBookingsInfo(Guid orderID);
        void SetBookingAccounting(Guid[] bookingIds, BookingAccountingStatus status);
        /// <summary>
        /// Progress can be read as an array for one order or one booking.
        /// BuildProgressChainForBookings returns one BookingProgress per entry for all bookings of
        /// an order.
        /// </summary>
        ProgressChainItem[] BuildProgressChainForOrder(Guid orderId);
        ProgressChainItem[] BuildProgressChainForBooking(Guid bookingId);
        List<BookingProgress> BuildProgressChainForBookings(Guid orderId);
        Guid[] PrepareUninstallBookings(Guid[] bookingObjectIds);
        /// <summary>
        /// This maps Guids to lists of Guids. forCostCenterDecider is a flag passed through to the
        /// implementation.
        /// </summary>
        Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired(Guid[] bookingIds, bool forCostCenterDecider);
        OrderDetailsInfo GetOrderDetails(Guid orderObjectId);
        OrderDetailsInfo GetOrderDetails(OrderRequestInfo orderRequestInfo);
        ShoppingCartInfo PrepareUninstallShoppingCart(Guid[] bookingObjectIds);
        OrderDetailsInfo[] GetUserOrdersList(Guid userId, string filter);
        OrdersResponseInfo GetUserOrdersList(OrdersRequestInfo ordersRequestInfo);
        OrderDetailsInfo[] GetUserDecideOrderList(Guid userId, string filter);
        OrdersResponseInfo GetUserDecideOrderList(OrdersRequestInfo ordersRequestInfo);
        /// <summary>
        /// The approval overloads here take either an OrderDecisionRequest or a bare array of order
        /// IDs, with optional comments and an attachment folder.
        /// </summary>
        void ApproveOrder(OrderDecisionRequest decisionInfo);
        void ApproveOrders(Guid[] orderIds);
        void ApproveOrders(Guid[] orderIds, string comments, string attachmentFolder);
        void ApproveOrderBookings(OrderDecisionRequest decisionInfo);
        void DeclineOrder(OrderDecisionRequest decisionInfo);
        void DeclineOrders(Guid[] ordersId, string comments, string attachmentFolder);
        CheckRebookInfo CheckRebook(Guid[] bookingsObjectId, Guid newRecipientId);
        void ClearCatalogsCache();
        /// <summary>
        /// GetExcludedServices and GetRequiredServices share one signature and response type and
        /// differ only in which dependency they report.
        /// </summary>
        DependentServiceResponse GetExcludedServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID);
        DependentServiceResponse GetRequiredServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID);
        /// <summary>
        /// whereExp is raw filter text. The two bool flags are passed through, and the result maps
        /// Guids to Guid arrays.
        /// </summary>
        Dictionary<Guid, Guid[]> BuildRequiredBookingsRelations(string whereExp, Guid orderRecipient, bool returnObjectId, bool addRequiredBookingToParent);
    }
}
