using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Security;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.OrderProcessing;
using talnerex.Portal.BizLayer.Provisioning;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Thin facade over the order, approval, provisioning and component classes; every call builds
    /// a new worker object, so no state is kept between calls.
    /// </summary>
    public class CatalogOrder : ICatalogOrderService, ICatalogOrderRestService
    {
        #region Implementation of ICatalogOrderService

        /// <summary>
        /// Rates a booking item.
        /// </summary>
        /// <remarks>Processes the booking's approval.</remarks>
        /// <param name="info">The rating info object.</param>
        public void RateBooking(RatingInfo info)
        {
            // No security context is opened here, unlike ApproveOrder and the other decision
            // calls.
            var orderService = new Services.OrderService();
            orderService.RateBooking(info);
        }

        /// <summary>
        /// Accepts a booking.
        /// </summary>
        /// <param name="info">The rating info object.</param>
        public bool AcceptBooking(RatingInfo info)
        {
            var orderService = new Services.OrderService();
            return orderService.AcceptBooking(info);
        }

        /// <summary>
        /// Accepts an order.
        /// </summary>
        /// <param name="info">The rating info object.</param>
        public void AcceptOrder(RatingInfo info)
        {
            var orderService = new Services.OrderService();
            orderService.AcceptOrder(info);
        }

        /// <summary>
        /// Approves an order.
        /// </summary>
        /// <param name="decisionInfo">The approving result object.</param>
        public void ApproveOrder(OrderDecisionRequest decisionInfo)
        {
            // Calls that change or read order state through OrderService run inside a security
            // context that is disposed when the call ends, even on an exception; rating, accept,
            // deny and lookup calls run without one.
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.ApproveOrder(decisionInfo);
            }
        }

        /// <summary>
        /// Approves the set of orders.
        /// </summary>
        /// <param name="orderIds">The collection of orders IDs.</param>
        public void ApproveOrders(Guid[] orderIds)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.ApproveOrders(orderIds);
            }
        }

        /// <summary>
        /// Approves the set of orders.
        /// </summary>
        /// <param name="orderIds">The collection of orders IDs.</param>
        /// <param name="comments">Decision comments.</param>
        /// <param name="attachmentFolder">Attachment folder.</param>
        public void ApproveOrders(Guid[] orderIds, string comments, string attachmentFolder)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.ApproveOrders(orderIds, comments, attachmentFolder);
            }
        }

        /// <summary>
        /// Approves the order's bookings.
        /// </summary>
        /// <param name="decisionInfo">The approving result object.</param>
        public void ApproveOrderBookings(OrderDecisionRequest decisionInfo)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.ApproveOrderBookings(decisionInfo);
            }
        }


        /// <summary>
        /// Builds list of provisioning progress chains for the all bookings in the order.
        /// </summary>
        /// <param name="bookingId">The booking ID.</param>
        /// <returns>List of provisioning progress chains.</returns>
        public ProgressChainItem[] BuildProgressChainForBooking(Guid bookingId)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.BuildProgressChainForBooking(bookingId);
            }
        }

        /// <summary>
        /// Gets the bookings progress chains for the particular order.
        /// </summary>
        /// <param name="orderId">The order ID.</param>
        /// <returns>List of the bookings progress chains for the order.</returns>
        public List<BookingProgress> BuildProgressChainForBookings(Guid orderId)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.BuildProgressChainForBookings(orderId);
            }
        }

        /// <summary>
        /// Builds list of provisioning progress chains for the all bookings in the order.
        /// </summary>
        /// <param name="orderId">The order ID.</param>
        /// <returns>List of provisioning progress chains.</returns>
        public ProgressChainItem[] BuildProgressChainForOrder(Guid orderId)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.BuildProgressChainForOrder(orderId);
            }
        }

        /// <summary>
        /// Creates an order.
        /// </summary>
        /// <param name="info">The order info object.</param>
        /// <returns>Created order ID.</returns>
        public Guid CreateOrderFromShoppingCart(OrderInfo info)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.CreateOrderFromShoppingCart(info);
            }
        }

        /// <summary>
        /// Creates a repair order.
        /// </summary>
        /// <param name="orderRequest">The repair order request info object.</param>
        /// <returns>The repair order response info object.</returns>
        public RepairOrderResponse CreateRepairOrder(RepairOrderRequest orderRequest)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.CreateRepairOrder(orderRequest);
            }
        }


        /// <summary>
        /// Creates an uninstall order.
        /// </summary>
        /// <param name="uninstallOrderInfo">The uninstall order info object.</param>
        /// <returns>Created order ID.</returns>
        public Guid CreateUninstallOrder(UninstallOrderInfo uninstallOrderInfo)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.CreateUninstallOrder(uninstallOrderInfo);
            }
        }

        /// <summary>
        /// Declines an order.
        /// </summary>
        /// <param name="decisionInfo">The decline result object.</param>
        public void DeclineOrder(OrderDecisionRequest decisionInfo)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.DeclineOrder(decisionInfo);
            }
        }

        /// <summary>
        /// Declines the set of orders.
        /// </summary>
        /// <param name="ordersId">The collection of orders IDs.</param>
        /// <param name="comments">Decision comments.</param>
        /// <param name="attachmentFolder">Attachment folder.</param>
        public void DeclineOrders(Guid[] ordersId, string comments, string attachmentFolder)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.DeclineOrders(ordersId, comments, attachmentFolder);
            }
        }

        /// <summary>
        /// Denies a booking.
        /// </summary>
        /// <param name="info">The rating info object.</param>
        public bool DenyBooking(RatingInfo info)
        {
            // Like AcceptBooking, this runs without a security context and passes the boolean
            // result through unchanged.
            var orderService = new Services.OrderService();
            return orderService.DenyBooking(info);
        }

        /// <summary>
        /// Denies an order.
        /// </summary>
        /// <param name="info">The rating info object.</param>
        public void DenyOrder(RatingInfo info)
        {
            var orderService = new Services.OrderService();
            orderService.DenyOrder(info);
        }

        /// <summary>
        /// Gets account service target info.
        /// </summary>
        /// <param name="info">Request target info.</param>
        /// <returns>Service target info.</returns>
        public AccountTargetInfo GetAccountTargetInfo(RequestTargetInfo info)
        {
            // Target info lookups run without a security context.
            var orderService = new Services.OrderService();
            return orderService.GetAccountTargetInfo(info);
        }

        /// <summary>
        /// Gets the computer service target info.
        /// </summary>
        /// <param name="info">Request target info.</param>
        /// <returns>Service target info.</returns>
        public ComputerTargetInfo GetComputerTargetInfo(RequestTargetInfo info)
        {
            var orderService = new Services.OrderService();
            return orderService.GetComputerTargetInfo(info);
        }

        /// <summary>
        /// Gets the mobile service target info.
        /// </summary>
        /// <param name="info">Request target info.</param>
        /// <returns>Service target info.</returns>
        public MobileTargetInfo GetMobileTargetInfo(RequestTargetInfo info)
        {
            var orderService = new Services.OrderService();
            return orderService.GetMobileTargetInfo(info);
        }

        /// <summary>
        /// Gets order details by order info object.
        /// </summary>
        /// <param name="orderObjectId">Order object ID.</param>
        /// <returns></returns>
        public OrderDetailsInfo GetOrderDetails(Guid orderObjectId)
        {
            var orderService = new Services.OrderService();
            return orderService.GetOrderDetails(orderObjectId);
        }

        /// <summary>
        /// Gets order details by request info object.
        /// </summary>
        /// <param name="orderRequestInfo"></param>
        /// <returns>Order details object.</returns>
        public OrderDetailsInfo GetOrderDetails(OrderRequestInfo orderRequestInfo)
        {
            var orderService = new Services.OrderService();
            return orderService.GetOrderDetails(orderRequestInfo);
        }

        /// <summary>
        /// Gets a list of orders that the user (decider) must approve.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="filter">The filter expression.</param>
        /// <returns>The collection of orders for approving.</returns>
        public OrderDetailsInfo[] GetUserDecideOrderList(Guid userId, string filter)
		{
            var orderService = new Services.OrderService();
            return orderService.GetUserDecideOrderList(userId, filter);
        }

        /// <summary>
        /// Gets a list of orders that the user (decider) must approve.
        /// </summary>
        /// <param name="ordersRequestInfo">The order request info object.</param>
        /// <returns>The collection of orders for approving.</returns>
        public OrdersResponseInfo GetUserDecideOrderList(OrdersRequestInfo ordersRequestInfo)
        {
            var orderService = new Services.OrderService();
            return orderService.GetUserDecideOrderList(ordersRequestInfo);
        }

        /// <summary>
        /// Gets an orders list.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="filter">The filter expression.</param>
        /// <returns>The collection of orders.</returns>
        public OrderDetailsInfo[] GetUserOrdersList(Guid userId, string filter)
		{
            var orderService = new Services.OrderService();
            return orderService.GetUserOrdersList(userId, filter);
        }

        /// <summary>
        /// Gets an orders list.
        /// </summary>
        /// <param name="ordersRequestInfo">The order request info object.</param>
        /// <returns>The collection of orders.</returns>
        public OrdersResponseInfo GetUserOrdersList(OrdersRequestInfo ordersRequestInfo)
        {
            var orderService = new Services.OrderService();
            return orderService.GetUserOrdersList(ordersRequestInfo);
        }

        /// <summary>
        /// Gets the uninstall shopping cart.
        /// </summary>
        /// <param name="bookingObjectIds">Collection of target bookings IDs</param>
        /// <returns>The result shopping cart object..</returns>
        public ShoppingCartInfo PrepareUninstallShoppingCart(Guid[] bookingObjectIds)
        {
            var orderService = new Services.OrderService();
            return orderService.PrepareUninstallShoppingCart(bookingObjectIds);
        }

        /// <summary>
        /// Remind the orders decider.
        /// </summary>
        /// <param name="info">Request operation information object.</param>
        public void RemindOrderDeciders(RequestOrderOperation info)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.RemindOrderDeciders(info);
            }
        }

        /// <summary>
        /// Withdraws a booking.
        /// </summary>
        /// <param name="info">Catalog order request info object.</param>
        /// <returns>Value "True" if booking was withdraw, value "False" in other case.</returns>
        public bool WithdrawBooking(RequestOrderOperation info)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.WithdrawBooking(info);
            }
        }

        /// <summary>
        /// Withdraws an order.
        /// </summary>
        /// <param name="info">Catalog order request info object.</param>
        public void WithdrawOrder(RequestOrderOperation info)
        {
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                orderService.WithdrawOrder(info);
            }
        }

        /// <summary>
        /// Finishes approval request workflow.
        /// </summary>
        /// <param name="info">Object, contained information about the workflow result.</param>
        public void CompleteApprovalWorkflow(CompleteApprovalWorkflowInfo info)
        {
            // Approval workflow calls go to CatalogOrderApproval instead of OrderService, and no
            // security context is opened.
            CatalogOrderApproval catalogOrderApproval = new CatalogOrderApproval();
            catalogOrderApproval.CompleteApprovalWorkflow(info);
        }

        /// <summary>
        /// Creates approval tasks inside approval workflow.
        /// </summary>
        /// <param name="info">Object, for managing workflow activating approval tasks.</param>
        /// <returns>Object, containing root activity of created approval tasks, if it was created.</returns>
        public CreateApprovalTasksResult CreateApprovalTasks(CreateApprovalTasksInfo info)
        {
            CatalogOrderApproval catalogOrderApproval = new CatalogOrderApproval();
            return catalogOrderApproval.CreateApprovalTasks(info);
        }

        /// <summary>
        /// Creates approval tasks deciders inside approval workflow.
        /// </summary>
        /// <param name="info">Object, for managing workflow activating approval tasks.</param>
        /// <returns>Object, containing CalculateApprovalDecidersResult information.</returns>
        public CalculateApprovalDecidersResult CalculateApprovalDeciders(CreateApprovalTasksInfo info)
        {
            CatalogOrderApproval catalogOrderApproval = new CatalogOrderApproval();
            return catalogOrderApproval.CalculateApprovalDeciders(info);
        }

        /// <summary>
        /// Processes approval workflow decision task.
        /// </summary>
        /// <param name="taskId">Decision task ID.</param>
        public void ProcessApprovalWorkflowTaskDecision(Guid taskId)
        {
            CatalogOrderApproval catalogOrderApproval = new CatalogOrderApproval();
            // The second argument is always true for calls made through this service.
            catalogOrderApproval.ProcessApprovalWorkflowTaskDecision(taskId, true);
        }

        /// <summary>
        /// Finishes booking provisioning workflow.
        /// </summary>
        /// <param name="finishProvisioningInfo"></param>
        public void FinishBookingProvisioning(FinishProvisioningInfo finishProvisioningInfo)
        {
            // Provisioning completion goes to CatalogOrderProvisioning without a security context.
            CatalogOrderProvisioning catalogOrderProvisioning = new CatalogOrderProvisioning();
            catalogOrderProvisioning.FinishBookingProvisioning(finishProvisioningInfo);
        }


        #endregion

        #region Order component operations

        /// <summary>
        /// Cancels list orders.
        /// </summary>
        /// <param name="ordersId">Collection of target orders ID.</param>
        public void CancelOrders(Guid[] ordersId)
        {
            // Cancellation goes through OrderComponent, not OrderService, and runs without a
            // security context.
            OrderComponent orderComponent = new OrderComponent();
            orderComponent.CancelOrders(ordersId);
        }

        /// <summary>
        /// Cancels list bookings.
        /// </summary>
        /// <param name="bookingsId">Collection of target bookings ID.</param>
        public void CancelBookings(Guid[] bookingsId)
        {
            OrderComponent orderComponent = new OrderComponent();
            orderComponent.CancelBookings(bookingsId);
        }

        /// <summary>
        /// Gets the bookings list by request info parameters.
        /// </summary>
        /// <param name="bookingsRequestInfo">The bookings request info object.</param>
        /// <returns>Bookings response info.</returns>
        public BookingsResponseInfo GetBookings(BookingsRequestInfo bookingsRequestInfo)
        {
            // The request is passed through as given; OrderComponent does the filtering and
            // paging.
            OrderComponent orderComponent = new OrderComponent();
            return orderComponent.GetBookings(bookingsRequestInfo);
        }

        #endregion

        #region Implementation of ICatalogOrderService

        /// <summary>
        /// Gets bookings where current booking is used.
        /// </summary>
        /// <param name="requestInfo">Relative bookings request information.</param>
        /// <returns>Collection of bookings related to current</returns>
        public Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired(RelatedBookingsRequestInfo requestInfo)
		{
			// Static call on Order; no worker instance or security context is created.
			return Order.GetBookingsWhereCurrentIsRequired(requestInfo);
		}

        /// <summary>
        /// Gets bootings wich are eligible to further processing during booking urinstalltion operation.
        /// </summary>
        /// <param name="relatedBookingsRequest">Related bookings request info.</param>
        /// <returns>Collection of bookings to be uninstalled along with ones related to current. Collection contains the initially provided booking as well.</returns>
        public Guid[] PrepareUninstallBookings(RelatedBookingsRequestInfo relatedBookingsRequest)
        {
            return Order.PrepareUninstallBookings(relatedBookingsRequest);
        }

        /// <summary>
        /// Gets bootings wich are eligible to further processing during booking rebooking operation.
        /// </summary>
        /// <param name="bookingsId">Booking IDs.</param>
        /// <param name="userID">User ID.</param>
        /// <returns>Returns affected bookings. First items would be uninstall bookings, second install bookings, third ended.</returns>
        public Guid[] PrepareRebookBookings(Guid[] bookingsId, Guid? userID = null)
        {
            // A null userID is passed through as null, not replaced with the current user.
            return Order.PrepareRebookBookings(bookingsId, userID);
        }

        /// <summary>
        /// Creates booking order.
        /// </summary>
        /// <param name="bookings">Collection of booking IDs.</param>
        /// <param name="newCostCenter">The new cost center.</param>
        /// <param name="newUser">The new user.</param>
        /// <param name="installBookingApproved">Install booking approved</param>
        /// <param name="uninstallBookingApproved">Uninstall booking approved</param>
        /// <returns>The created order IDs.</returns>
        public Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser,
            bool installBookingApproved, bool uninstallBookingApproved)
        {
            // One call may create several orders, so the result is an array of order IDs.
            using (var context = new SpsBizLogicSecurityContext())
            {
                var orderService = new Services.OrderService();
                return orderService.CreateAdjustmentOrder(bookings, newCostCenter, newUser, installBookingApproved, uninstallBookingApproved);
            }
        }

        /// <summary>
        /// Get the service dependences of specified services for specified user.
        /// </summary>
        /// <param name="serviceBookings">Source booking info collection.</param>
        /// <param name="orderUserID">Target user.</param>
        /// <param name="shoppingCartObjectID">Shopping cart object ID.</param>
        /// <returns>Dependent services for the specified services.</returns>
        public DependentServiceResponse GetExcludedServices(
			BookingTargetInfo[] serviceBookings, Guid orderUserID, Guid shoppingCartObjectID)
        {
            var orderService = new Services.OrderService();
            // The single recipient is wrapped in a one-element array because OrderService accepts
            // several users; for example, one user ID gives an array of length 1.
            return orderService.GetExcludedServices(serviceBookings, new Guid[] { orderUserID }, shoppingCartObjectID);
        }

		/// <summary>
		/// Get the service reqirements of specified services for specified user.
		/// </summary>
		/// <param name="serviceBookings">Source booking info collection.</param>
		/// <param name="orderUserID">Target user.</param>
		/// <param name="shoppingCartObjectID">Shopping cart</param>
		/// <returns>Required services for the specified services.</returns>
		public DependentServiceResponse GetRequiredServices(
            BookingTargetInfo[] serviceBookings, Guid orderUserID, Guid shoppingCartObjectID)
        {
            var orderService = new Services.OrderService();
            // Same one-element wrapping of the recipient as in GetExcludedServices.
            return orderService.GetRequiredServices(serviceBookings, new Guid[] { orderUserID }, shoppingCartObjectID);
        }

        /// <summary>
        /// Applies approval status to the orders.
        /// </summary>
        /// <param name="finishApproval">Approval results.</param>
        public void FinishApprovalForOrders(FinishOrderApprovalInfo finishApproval)
        {
            // Runs without a security context, unlike ApproveOrder and DeclineOrder.
            var orderService = new Services.OrderService();
            orderService.FinishApprovalForOrders(finishApproval);
        }

        #endregion
    }
}
