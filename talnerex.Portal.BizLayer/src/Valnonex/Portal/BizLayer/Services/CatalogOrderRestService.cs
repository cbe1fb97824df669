/*
 * Exposes catalog order operations by forwarding each call unchanged to one CatalogOrder component
 * that the instance holds. These operations cover rating, accepting, approving, declining and
 * withdrawing bookings and orders; creating shopping-cart, repair, uninstall and adjustment
 * orders; and reading order, booking and target details. The service adds no logic of its own.
 * Several calls (approvals, declines, order creation and withdrawals) run inside a using scope of
 * SpsBizLogicSecurityContext, so the context is created before the component call and disposed
 * when that call returns or throws.
 */
using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.BizLayer.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder;
using talnerex.SPS.Contracts.Portal.ServiceContracts;

namespace Valnonex.Portal.BizLayer.Services
{
    public class CatalogOrderRestService : ICatalogOrderRestService
    {
        /// <summary>
        /// Get-only, so it is assigned only in the constructor; each service instance owns its own
        /// component, and derived classes can read it but not replace it.
        /// </summary>
        protected CatalogOrder CatalogOrderComponent { get;}

        /// <summary>
        /// Creating the component here means every call on this instance goes to the same
        /// CatalogOrder object; nothing is resolved from outside.
        /// </summary>
        public CatalogOrderRestService()
        {
            CatalogOrderComponent = new CatalogOrder();
        }

        /// <summary>
        /// RateBooking, AcceptBooking, AcceptOrder, DenyBooking and DenyOrder all take the same
        /// ServiceManager RatingInfo type and, unlike the approve and decline calls, are forwarded
        /// without a security context scope.
        /// </summary>
        public void RateBooking(talnerex.SPS.Contracts.ServiceManager.DataContracts.RatingInfo info)
        {
            CatalogOrderComponent.RateBooking(info);
        }

        public bool AcceptBooking(talnerex.SPS.Contracts.ServiceManager.DataContracts.RatingInfo info)
        {
            return CatalogOrderComponent.AcceptBooking(info);
        }

        public void AcceptOrder(talnerex.SPS.Contracts.ServiceManager.DataContracts.RatingInfo info)
        {
            CatalogOrderComponent.AcceptOrder(info);
        }

        /// <summary>
        /// The using statement without braces covers only the next statement, so the context lives
        /// exactly for the component call and is disposed even if that call throws.
        /// </summary>
        public void ApproveOrder(OrderDecisionRequest decisionInfo)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                CatalogOrderComponent.ApproveOrder(decisionInfo);
        }

        /// <summary>
        /// Of the two overloads, this one passes comments and an attachment folder along with the
        /// ids, and the one below passes only the ids; the argument count alone picks the component
        /// overload.
        /// </summary>
        public void ApproveOrders(Guid[] orderIds, string comments, string attachmentFolder)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                CatalogOrderComponent.ApproveOrders(orderIds, comments, attachmentFolder);
        }

        public void ApproveOrders(Guid[] orderIds)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                CatalogOrderComponent.ApproveOrders(orderIds);
        }

        public void ApproveOrderBookings(OrderDecisionRequest decisionInfo)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                CatalogOrderComponent.ApproveOrderBookings(decisionInfo);
        }

        /// <summary>
        /// The booking and order variants return ProgressChainItem arrays built entirely by the
        /// component; no security context is opened for these reads.
        /// </summary>
        public ProgressChainItem[] BuildProgressChainForBooking(Guid bookingId)
        {
            return CatalogOrderComponent.BuildProgressChainForBooking(bookingId);
        }

        public ProgressChainItem[] BuildProgressChainForOrder(Guid orderId)
        {
            return CatalogOrderComponent.BuildProgressChainForOrder(orderId);
        }

        /// <summary>
        /// Returning from inside the using block still disposes the context, after the Guid from
        /// the component has been obtained.
        /// </summary>
        public Guid CreateOrderFromShoppingCart(OrderInfo info)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                return CatalogOrderComponent.CreateOrderFromShoppingCart(info);
        }

        public RepairOrderResponse CreateRepairOrder(RepairOrderRequest orderRequest)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                return CatalogOrderComponent.CreateRepairOrder(orderRequest);
        }

        public Guid CreateUninstallOrder(UninstallOrderInfo uninstallOrderInfo)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                return CatalogOrderComponent.CreateUninstallOrder(uninstallOrderInfo);
        }

        public void DeclineOrder(OrderDecisionRequest decisionInfo)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                CatalogOrderComponent.DeclineOrder(decisionInfo);
        }

        public void DeclineOrders(Guid[] ordersId, string comments, string attachmentFolder)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext())
                CatalogOrderComponent.DeclineOrders(ordersId, comments, attachmentFolder);
        }

        public bool DenyBooking(talnerex.SPS.Contracts.ServiceManager.DataContracts.RatingInfo info)
        {
            return CatalogOrderComponent.DenyBooking(info);
        }

        public void DenyOrder(talnerex.SPS.Contracts.ServiceManager.DataContracts.RatingInfo info)
        {
            CatalogOrderComponent.DenyOrder(info);
        }

        public AccountTargetInfo GetAccountTargetInfo(RequestTargetInfo info)
        {
            return CatalogOrderComponent.GetAccountTargetInfo(info);
        }

        public ComputerTargetInfo GetComputerTargetInfo(RequestTargetInfo info)
        {
            return CatalogOrderComponent.GetComputerTargetInfo(info);
        }

        /// <summary>
        /// One overload looks up by object id and the other by an OrderRequestInfo; both hand back
        /// the component's OrderDetailsInfo directly.
        /// </summary>
        public OrderDetailsInfo GetOrderDetails(Guid orderObjectId)
        {
            return CatalogOrderComponent.GetOrderDetails(orderObjectId);
        }

        public OrderDetailsInfo GetOrderDetails(OrderRequestInfo orderRequestInfo)
        {
            return CatalogOrderComponent.GetOrderDetails(orderRequestInfo);
        }

        /// <summary>
        /// The list getters come in pairs: the userId-and-filter form returns a plain array, and
        /// the request-object form returns an OrdersResponseInfo wrapper; the filter string is
        /// passed through uninterpreted here.
        /// </summary>
        public OrderDetailsInfo[] GetUserDecideOrderList(Guid userId, String filter)
        {
            return CatalogOrderComponent.GetUserDecideOrderList(userId, filter);
        }

        public OrdersResponseInfo GetUserDecideOrderList(OrdersRequestInfo orderRequestInfo)
        {
            return CatalogOrderComponent.GetUserDecideOrderList(orderRequestInfo);
        }

        public OrderDetailsInfo[] GetUserOrdersList(Guid userId, string filter)
        {
            return CatalogOrderComponent.GetUserOrdersList(userId, filter);
        }

        public OrdersResponseInfo GetUserOrdersList(OrdersRequestInfo ordersRequestInfo)
        {
            return CatalogOrderComponent.GetUserOrdersList(ordersRequestInfo);
        }

        public ShoppingCartInfo PrepareUninstallShoppingCart(Guid[] bookingObjectIds)
        {
            return CatalogOrderComponent.PrepareUninstallShoppingCart(bookingObjectIds);
        }

        public void RemindOrderDeciders(RequestOrderOperation info)
        {
            CatalogOrderComponent.RemindOrderDeciders(info);
        }

        /// <summary>
        /// Withdrawals run under the security context like approvals, while RemindOrderDeciders
        /// above does not.
        /// </summary>
        public bool WithdrawBooking(RequestOrderOperation info)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext()) return CatalogOrderComponent.WithdrawBooking(info);
        }

        public void WithdrawOrder(RequestOrderOperation info)
        {
            using (new talnerex.SPS.Security.SpsBizLogicSecurityContext()) CatalogOrderComponent.WithdrawOrder(info);
        }

        public BookingsResponseInfo GetBookings(BookingsRequestInfo bookingsRequestInfo)
        {
            return CatalogOrderComponent.GetBookings(bookingsRequestInfo);
        }

        /// <summary>
        /// The dictionary is built by the component and returned as the same instance, without
        /// being copied or regrouped here.
        /// </summary>
        public Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired(
            RelatedBookingsRequestInfo requestInfo)
        {
            return CatalogOrderComponent.GetBookingsWhereCurrentIsRequired(requestInfo);
        }

        public Guid[] PrepareUninstallBookings(RelatedBookingsRequestInfo relatedBookingsRequest)
        {
            return CatalogOrderComponent.PrepareUninstallBookings(relatedBookingsRequest);
        }

        public Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser, 
            bool installBookingApproved, bool uninstallBookingApproved)
        {
            return CatalogOrderComponent.CreateAdjustmentOrder(bookings, newCostCenter, newUser, installBookingApproved, uninstallBookingApproved);
        }

        public DependentServiceResponse GetExcludedServices(BookingTargetInfo[] serviceBookings, Guid orderUserID, Guid shoppingCartObjectID)
        {
            return CatalogOrderComponent.GetExcludedServices(serviceBookings, orderUserID, shoppingCartObjectID);
        }

        public DependentServiceResponse GetRequiredServices(BookingTargetInfo[] serviceBookings, Guid orderUserID, Guid shoppingCartObjectID)
        {
            return CatalogOrderComponent.GetRequiredServices(serviceBookings, orderUserID, shoppingCartObjectID);
        }

        /// <summary>
        /// Forwarded without a security context, unlike ApproveOrder and ApproveOrders.
        /// </summary>
        public void FinishApprovalForOrders(FinishOrderApprovalInfo finishApproval)
        {
            CatalogOrderComponent.FinishApprovalForOrders(finishApproval);
        }
    }

}
