/*
 * Service facade for ordering and approval in which most methods pass their arguments straight to
 * the static Order, ServiceHelper, ServiceBooking, OrderProgress or RebookHelper components and
 * return what those give back. The approval entry points check their input first, rejecting empty
 * order ids or empty id lists, and then create a Components.Approval instance that approves either
 * a whole order or selected bookings. DecideOrderOrBookings reads the interactive user from
 * SpsPrincipal and finds that user's active approval tasks on the order. It then lets DecideTasks
 * run a decision callback once per workflow and copies attachments afterwards. The class keeps no
 * state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Security;
using AdjustmentOrderInfo = talnerex.SPS.Contracts.Portal.AdjustmentOrderInfo;
using ServicesInternal = talnerex.Portal.BizLayer.Components.ServiceHelper;
using UninstallOrderInfo = talnerex.SPS.Contracts.Portal.DataContracts.UninstallOrderInfo;

namespace talnerex.Portal.BizLayer.Services
{
    public class OrderService : ISelfServiceOrder, ICatalogOrderService
    {
        /// <summary>
        /// Wraps the single recipient in a one-element array because the helper takes a list of
        /// recipients; the where-clause text is passed through unchanged.
        /// </summary>
        public KeyValuePair<Guid, ServiceRequiredServicesInfo>[] GetMissingRequiredServices(Guid[] serviceIDs, Guid orderRecipient, string additionalWhereClause)
        {
            return ServicesInternal.GetRequiredServices(serviceIDs, new[] { orderRecipient }, additionalWhereClause);
        }

        public KeyValuePair<Guid, Guid[]>[] GetDirectRequiredServices(Guid[] serviceIDs, Guid orderRecipient)
        {
            return ServicesInternal.GetDirectRequiredServices(serviceIDs, orderRecipient);
        }

        public Guid CreateOrderFromShoppingCart(OrderInfo info)
        {
            return Order.CreateOrderFromShoppingCart(info);
        }

        public Guid CreateInstallationOrder(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos)
        {
            return Order.CreateInstallationOrder(orderInfo, bookingInfos);
        }

        /// <summary>
        /// Passes the caller's automatic-approval flag on to Order, while the two-argument overload
        /// above leaves that choice to Order.
        /// </summary>
        public Guid CreateInstallationOrder(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos, bool automaticApproval)
        {
            return Order.CreateInstallationOrder(orderInfo, bookingInfos, automaticApproval);
        }

        public Guid CreateUninstallOrder(UninstallOrderInfo uninstallOrderInfo)
        {
            return Order.CreateUninstallOrder(uninstallOrderInfo);
        }

        /// <summary>
        /// runApproval is set by Order.GetUnistallationBookingInfos and handed back to the caller
        /// through the out parameter.
        /// </summary>
        public List<ServiceBookingInfo> GetUnistallationBookingInfos(Guid[] bookingIds, out bool runApproval)
        {
            return Order.GetUnistallationBookingInfos(bookingIds, out runApproval);
        }

        /// <summary>
        /// Unpacks the request into order, booking ids and automatic-approval flag, then runs the
        /// three-argument overload below and returns the new order id wrapped in a
        /// RepairOrderResponse.
        /// </summary>
        public RepairOrderResponse CreateRepairOrder(RepairOrderRequest orderRequest)
        {
            var response = new RepairOrderResponse
                               {
                                   OrderObjectId = CreateRepairOrder(orderRequest.Order, orderRequest.BookingIds, orderRequest.AutomaticApproval)
                               };
            return response;
        }

        public Guid CreateRepairOrder(OrderInfo info, Guid[] bookingIds)
        {
            return Order.CreateRepairOrder(info, bookingIds);
        }

        public Guid CreateRepairOrder(OrderInfo info, Guid[] bookingIds, bool automaticApproval)
        {
            return Order.CreateRepairOrder(info, bookingIds, automaticApproval);
        }

        public Guid[] CreateAdjustmentOrder(AdjustmentOrderInfo adjustmentOrder)
        {
            return Order.CreateAdjustmentOrder(adjustmentOrder);
        }

        /// <summary>
        /// Fixes useUninstallWithoutApproval to false and defers to the six-argument overload.
        /// </summary>
        public Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser, bool installBookingApproved, bool uninstallBookingApproved)
        {
            return CreateAdjustmentOrder(bookings, newCostCenter, newUser, installBookingApproved, uninstallBookingApproved, false);
        }

        /// <summary>
        /// Packs the loose arguments into an AdjustmentOrderInfo, so this path and the
        /// data-contract overload above end in the same Order.CreateAdjustmentOrder call and return
        /// the ids that call produces.
        /// </summary>
        public Guid[] CreateAdjustmentOrder(Guid[] bookings, Guid newCostCenter, Guid newUser, bool installBookingApproved, bool uninstallBookingApproved, bool useUninstallWithoutApproval)
        {
            var adjustmentOrderInfo = new AdjustmentOrderInfo
            {
                Bookings = bookings,
                NewCostCenterId = newCostCenter,
                NewUserId = newUser,
                ApproveInstallBookings = installBookingApproved,
                ApproveUninstallBookings = uninstallBookingApproved,
                UseUninstallWithoutApproval = useUninstallWithoutApproval
            };
            return Order.CreateAdjustmentOrder(adjustmentOrderInfo);
        }

        public Guid[] PrepareRebookBookings(Guid[] bookingObjectIds)
        {
            return Order.PrepareRebookBookings(bookingObjectIds);
        }

        public OrderCostsInfo RecalculateOrder(Guid orderId)
        {
            return Order.RecalculateOrder(orderId);
        }

        public OrderCostsInfo RecalculateOrder(RecalculateOrderInfo recalculateOrderInfo)
        {
            return Order.RecalculateOrder(recalculateOrderInfo);
        }

        public OrderCostsInfo CalculateCosts(CalculationInfo[] infoList)
        {
            return Order.CalculateCosts(infoList);
        }

        public bool UpdateServiceBookingOrderAmount(Guid serviceBookingID, int orderAmount)
        {
            return Order.UpdateServiceBookingOrderAmount(serviceBookingID, orderAmount);
        }

        public void UpdateServiceBookingOrderAmount(Guid serviceBookingID, int orderAmount,
            Guid orderObjectId)
        {
            Order.UpdateServiceBookingOrderAmount(serviceBookingID, orderAmount, orderObjectId);
        }

        /// <summary>
        /// Only ObjectId and Comments of the request are used.
        /// </summary>
        public void WithdrawOrder(RequestOrderOperation info)
        {
            Order.WithdrawOrder(info.ObjectId, info.Comments);
        }

        public bool WithdrawBooking(RequestOrderOperation info)
        {
            return Order.WithdrawBooking(info.ObjectId, info.Comments);
        }

        public void AcceptOrder(RatingInfo info)
        {
            Order.AcceptOrder(info.Id, (int)info.Rate, info.Comments);
        }

        public void DenyOrder(RatingInfo info)
        {
            Order.DenyOrder(info.Id, (int)info.Rate, info.Comments);
        }
        /// <summary>
        /// Unlike AcceptOrder, DenyOrder and DenyBooking, this also forwards info.AcceptChild; all
        /// four cast the rating to int before it reaches Order.
        /// </summary>
        public bool AcceptBooking(RatingInfo info)
        {
            return Order.AcceptBooking(info.Id, (int)info.Rate, info.Comments, info.AcceptChild);
        }

        public bool DenyBooking(RatingInfo info)
        {
            return Order.DenyBooking(info.Id, (int)info.Rate, info.Comments);
        }

        public void RateBooking(RatingInfo info)
        {
            Order.RateBooking(info);
        }

        public void RemindOrderDeciders(RequestOrderOperation info)
        {
            Order.RemindOrderDeciders(info.ObjectId, info.Comments);
        }

        public Dictionary<Guid, string> GetUserServicesExcludingForService(Guid[] serviceIDs, Guid[] orderRecipients)
        {
            return ServicesInternal.GetUserServicesExcludingForService(serviceIDs, orderRecipients);
        }

        public ComputerTargetInfo GetComputerTargetInfo(RequestTargetInfo info)
        {
            return ServicesInternal.GetComputerTargetInfo(info);
        }

        public AccountTargetInfo GetAccountTargetInfo(RequestTargetInfo info)
        {
            return ServicesInternal.GetAccountTargetInfo(info);
        }

        /// <summary>
        /// Unlike the computer and account variants, which pass the whole request, this one passes
        /// only the service id, current user and order recipient.
        /// </summary>
        public MobileTargetInfo GetMobileTargetInfo(RequestTargetInfo info)
        {
            return ServicesInternal.GetMobileTargetInfo(info.ServiceId, info.CurrentUser, info.OrderRecipient);
        }

        public void CancelOrders(Guid[] ordersId)
        {
            Order.CancelOrders(ordersId);
        }

        public void CancelBookings(Guid[] bookingsId)
        {
            Order.CancelBookings(bookingsId);
        }

        public void FinishApprovalForOrders(Guid[] ordersId)
        {
            Order.FinishApprovalForOrders(ordersId);
        }
        public void FinishApprovalForOrders(FinishOrderApprovalInfo orderApprovalInfo)
        {
            Order.FinishApprovalForOrders(orderApprovalInfo);
        }

        public List<ServiceBookingInfo> GetOrderBookingsInfo(Guid orderID)
        {
            return Order.GetOrderBookingsInfos(orderID);
        }

        /// <summary>
        /// Sets one accounting status on all given bookings through ServiceBooking rather than
        /// Order.
        /// </summary>
        public void SetBookingAccounting(Guid[] bookingIds, BookingAccountingStatus status)
        {
            ServiceBooking.SetBookingsAccountingState(bookingIds, status);
        }

        /// <summary>
        /// The three progress methods read from OrderProgress, for one order, for one booking, or
        /// per booking of an order as the BookingProgress list type shows.
        /// </summary>
        public ProgressChainItem[] BuildProgressChainForOrder(Guid orderId)
        {
            return OrderProgress.BuildProgressChainForOrder(orderId);
        }

        public ProgressChainItem[] BuildProgressChainForBooking(Guid bookingId)
        {
            return OrderProgress.BuildProgressChainForBooking(bookingId);
        }

        public List<BookingProgress> BuildProgressChainForBookings(Guid orderId)
        {
            return OrderProgress.BuildProgressChainForBookings(orderId);
        }

        public Guid[] PrepareUninstallBookings(Guid[] bookingObjectIds)
        {
            return Order.PrepareUninstallBookings(bookingObjectIds);
        }

        public Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired(Guid[] bookingIds, bool forCostCenterDecider)
        {
            return Order.GetBookingsWhereCurrentIsRequired(bookingIds, forCostCenterDecider);
        }

        /// <summary>
        /// Builds a request with only OrderObjectId set, so every other OrderRequestInfo option
        /// keeps its default.
        /// </summary>
        public OrderDetailsInfo GetOrderDetails(Guid orderObjectId)
        {
            return Order.GetOrderDetails(new OrderRequestInfo { OrderObjectId = orderObjectId });
        }
        public OrderDetailsInfo GetOrderDetails(OrderRequestInfo orderRequestInfo)
        {
            return Order.GetOrderDetails(orderRequestInfo);
        }        

        public ShoppingCartInfo PrepareUninstallShoppingCart(Guid[] bookingObjectIds)
        {
            return Order.PrepareUninstallShoppingCart(bookingObjectIds);
        }

        /// <summary>
        /// Returns only the Orders array of the response; anything else in the OrdersResponseInfo
        /// is dropped.
        /// </summary>
        public OrderDetailsInfo[] GetUserOrdersList(Guid userId, string filter)
        {
            return Order.GetUserOrdersList(userId, filter).Orders;
        }

        public OrdersResponseInfo GetUserOrdersList(OrdersRequestInfo ordersRequestInfo)
        {
            return Order.GetUserOrdersList(ordersRequestInfo);
        }

        public OrderDetailsInfo[] GetUserDecideOrderList(Guid userId, string filter)
        {
            return Order.GetUserDecideOrderList(userId, filter);
        }

        public OrdersResponseInfo GetUserDecideOrderList(OrdersRequestInfo ordersRequestInfo)
        {
            return Order.GetUserDecideOrderList(ordersRequestInfo);
        }

        /// <summary>
        /// The order id is checked first, so an empty id throws before any approval object is
        /// created.
        /// </summary>
        public void ApproveOrder(OrderDecisionRequest decisionInfo)
        {
            if (decisionInfo.OrderObjectId == Guid.Empty)
            {
                throw new ArgumentException("Order ObjectId is Empty!", nameof(decisionInfo));
            }

            // A non-empty DecideBookings list selects per-booking approval, while null or empty
            // approves the whole order.
            if (decisionInfo.DecideBookings != null && decisionInfo.DecideBookings.Length > 0)
            {
                // A fresh request is built from five fields, so any other field set on
                // decisionInfo does not reach ApproveOrderBookings.
                new Components.Approval().ApproveOrderBookings(new OrderDecisionRequest
                {
                    OrderObjectId = decisionInfo.OrderObjectId,
                    Comments = decisionInfo.Comments,
                    DecideBookings = decisionInfo.DecideBookings,
                    AttachmentFolder = decisionInfo.AttachmentFolder,
                    DecideRelatedBookings = decisionInfo.DecideRelatedBookings
                });
            }
            else
            {
                new Components.Approval().ApproveOrder(decisionInfo.OrderObjectId, decisionInfo.Comments, decisionInfo.AttachmentFolder);
            }
        }
        /// <summary>
        /// Approves with null comments and a null attachment folder; a null or empty id array still
        /// throws in the overload below.
        /// </summary>
        public void ApproveOrders(Guid[] orderIds)
        {
            ApproveOrders(orderIds, null, null);
        }

        public void ApproveOrders(Guid[] orderIds, string comments, string attachmentFolder)
        {
            if (orderIds == null || orderIds.Length == 0)
            {
                throw new ArgumentException("Orders ObjectId are Empty!", nameof(orderIds));
            }

            new Components.Approval().ApproveOrders(orderIds, comments, attachmentFolder);
        }

        /// <summary>
        /// Stricter than ApproveOrder, because an empty booking list throws here instead of falling
        /// back to whole-order approval.
        /// </summary>
        public void ApproveOrderBookings(OrderDecisionRequest decisionInfo)
        {
            if (decisionInfo.OrderObjectId == Guid.Empty)
            {
                throw new ArgumentException("Order ObjectId is Empty!", nameof(decisionInfo));
            }
            if (decisionInfo.DecideBookings == null || decisionInfo.DecideBookings.Length == 0)
            {
                throw new ArgumentException("Approve Bookings List is Empty!", nameof(decisionInfo));
            }

            new Components.Approval().ApproveOrderBookings(new OrderDecisionRequest
            {
                OrderObjectId = decisionInfo.OrderObjectId,
                Comments = decisionInfo.Comments,
                DecideBookings = decisionInfo.DecideBookings,
                AttachmentFolder = decisionInfo.AttachmentFolder,
                DecideRelatedBookings = decisionInfo.DecideRelatedBookings
            });
        }

        /// <summary>
        /// Decides all of the current user's active approval tasks on one order, approving or
        /// declining as isApproved says, either for the whole order or for the listed bookings.
        /// </summary>
        public void DecideOrderOrBookings(Guid orderId, string comments, string attachmentFolder,
            Guid[] approvedBookings, bool approveChildBookings, bool isApproved)
        {
            // The user check comes before the order check, so a call without an interactive user
            // fails with InvalidOperationException even when orderId is also empty.
            var userFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (userFragmentId == Guid.Empty)
                throw new InvalidOperationException("Interactive user is not set");
            // An empty order Guid is reported here as ArgumentNullException, not as
            // ArgumentException like in the other approval methods.
            if (orderId == Guid.Empty)
                throw new ArgumentNullException(nameof(orderId));


            // If the user has no active tasks on this order, DecideTasks throws
            // ArgumentNullException and nothing is decided or copied.
            var assignedApprovalIDs = ApprovalHelper.GetActiveApprovalTasksAssignedToUser(orderId, userFragmentId);

            
            // The callback receives one workflow's task ids per call; the captured
            // approvedBookings chooses between a per-booking and a whole-order decision, and both
            // branches forward approveChild.
            DecideTasks(assignedApprovalIDs, userFragmentId, comments, approvedBookings, approveChildBookings, isApproved,
                            (tIds, uId, com, bookingIds, approveChild, r) =>
                                {
                                    // Null or empty approvedBookings means a whole-order
                                    // decision.
                                    if(approvedBookings != null && approvedBookings.Length > 0)
                                        Components.Approval.ApproveTasksBookingsGroupedByWorkflow(tIds, uId, com, bookingIds, approveChild, r);
                                    else
                                        Components.Approval.ApproveTasksGroupedByWorkflow(tIds, uId, com, approveChild, isApproved);
                                });

            // Runs only after every workflow group has been decided, so if a decision throws, no
            // attachments are copied.
            Components.Approval.CopyApprovalAttachments(attachmentFolder, assignedApprovalIDs);
        }

        public void DeclineOrder(OrderDecisionRequest decisionInfo)
        {
            if (decisionInfo.OrderObjectId == Guid.Empty)
            {
                throw new ArgumentException("Order ObjectId is Empty!", nameof(decisionInfo));
            }

            // Declines the whole order; unlike ApproveOrder there is no per-booking branch.
            new Components.Approval().DeclineOrder(decisionInfo.OrderObjectId, decisionInfo.Comments, decisionInfo.AttachmentFolder);
        }
        /// <summary>
        /// A null or empty id array throws before any Approval object is created.
        /// </summary>
        public void DeclineOrders(Guid[] ordersId, string comments, string attachmentFolder)
        {
            if (ordersId == null || ordersId.Length == 0)
            {
                throw new ArgumentException("Order ObjectIds are Empty!", nameof(ordersId));
            }

            new Components.Approval().DeclineOrders(ordersId, comments, attachmentFolder);
        }

        public CheckRebookInfo CheckRebook(Guid[] bookingsObjectId, Guid newRecipientId)
        {
            return RebookHelper.CheckRebook(bookingsObjectId, newRecipientId);
        }

        public Guid[] ManualBookingsUninstalling(Guid[] installBookingsId)
        {
            return Order.ManualBookingsUninstalling(installBookingsId);
        }

        /// <summary>
        /// The portfolio service is resolved from ServiceLocator on each call rather than held in a
        /// field.
        /// </summary>
        public void ClearCatalogsCache()
        {
            IServiceCatalogPortfolio service = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
            service.ClearCatalogsCache();
        }

        public DependentServiceResponse GetExcludedServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID)
        {
            return ServiceHelper.GetExcludedServices(serviceBookings, orderUserIDs, shoppingCartObjectID);
        }

        public DependentServiceResponse GetRequiredServices(BookingTargetInfo[] serviceBookings, Guid[] orderUserIDs, Guid shoppingCartObjectID)
        {
            return ServiceHelper.GetRequiredServices(serviceBookings, orderUserIDs, shoppingCartObjectID);
        }

        /// <summary>
        /// All four arguments, including the raw where-expression text, go to Order unchanged.
        /// </summary>
        public Dictionary<Guid, Guid[]> BuildRequiredBookingsRelations(string whereExp, Guid orderRecipient, bool returnObjectId, bool addRequiredBookingToParent)
        {
            return Order.BuildRequiredBookingsRelations(whereExp, orderRecipient, returnObjectId, addRequiredBookingToParent);
        }

        /// <summary>
        /// Splits the task ids by workflow so the callback sees one workflow per call. Example:
        /// tasks t1 and t2 in workflow A and t3 in workflow B give two calls, with [t1, t2] and
        /// [t3]. A single task id skips the grouping lookup and is passed as is.
        /// </summary>
        private static void DecideTasks(Guid[] approvalIds, Guid userId, string comments, Guid[] approvedBookings, bool approveChildBookings, bool isApproved, Action<Guid[], Guid, string, Guid[], bool, bool> callback)
        {
            // Throws ArgumentNullException for an empty array as well as for null.
            if (approvalIds == null || approvalIds.Length == 0) throw new ArgumentNullException("approvalIDs");
            
            if (approvalIds.Length > 1)
            {
                var workflows = ApprovalTask.GroupApprovalTasksByWorkflowId(approvalIds);
                foreach (var wf in workflows)
                {
                    callback(wf.Value.ToArray(), userId, comments, approvedBookings, approveChildBookings, isApproved);
                }
            }
            else
                callback(approvalIds, userId, comments, approvedBookings, approveChildBookings, isApproved);
        }
    }
}
