using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.Services.Workflow;
using talnerex.Portal.BizLayer.Provisioning;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Security;

namespace talnerex.Portal.BizLayer.Approval
{
    /// <summary>
    /// Starts the approval workflow of an order and ends the approval of its bookings: bookings no
    /// decider declined become approved and go on to provisioning; an order left without approved
    /// bookings is closed as rejected.
    /// </summary>
    public static class ApprovalWatcher
    {
        /// <summary>
        /// Starts the named approval workflow for the order. The workflow gets the order and its
        /// creator as arguments; the order's bookings that still wait for approval are its initial
        /// objects, which the approval workflow's end handler reads back.
        /// </summary>
        public static void StartApprovalWorkflow(string workflowName, Guid orderObjectId, Guid creatorId)
        {
            ApprovalLogHelper.Info("Start approval workflow '{0}' for order {1}", workflowName, orderObjectId);
            var bookings = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, "[Expression-ObjectID] AS BookingObjID")
            {
                Where = "Order.[Expression-ObjectID] = @OrderId AND ApprovalStatus = @Open"
            };
            bookings.AsqlParameters.Add("@OrderId", orderObjectId);
            bookings.AsqlParameters.Add("@Open", (int)BookingApprovalStatus.Open);
            bookings.Load();

            var relatedObjects = DALHelper.ConverTableToGuidArray(bookings.DataSet.Tables[0], "BookingObjID")
                .Select(id => new ObjectReference { ObjectId = id, TypeId = PortalConsts.ServiceBookingTypeID, Type = (int)ProcessObjectRelationType.Initial })
                .ToArray();
            new WorkflowFactoryAsync(workflowName).StartWorkflow(
                new[] { new WorkflowArgument("OrderObjectID", orderObjectId), new WorkflowArgument("CreatorID", creatorId) },
                relatedObjects);
        }

        /// <summary>
        /// Ends the approval of the bookings (fragment ids) of an order. A common approval also marks
        /// the order's common approval as processed. With autoApproval the still undecided bookings
        /// get an approval task without deciders first, so they show as approved automatically.
        /// Undecided bookings become approved; the approved ones are provisioned. If none is
        /// approved the order state is brought in line with its bookings.
        /// </summary>
        public static void CompleteApprovalWorkflow(Guid orderObjectId, Guid[] bookingIds, bool isCommonApproval, bool autoApproval = false)
        {
            bookingIds = bookingIds ?? new Guid[0];
            ApprovalLogHelper.Info("Complete approval of order {0} for {1} booking(s); common approval = {2}, automatic = {3}",
                orderObjectId, bookingIds.Length, isCommonApproval, autoApproval);
            using (new SpsBizLogicSecurityContext())
            {
                var order = new FragmentRequestBase(PortalConsts.OrderClassBaseID, ColumnSelectOption.Custom, "ID AS OrderID")
                {
                    Where = "[Expression-ObjectID] = @OrderId"
                };
                order.AsqlParameters.Add("@OrderId", orderObjectId);
                order.Load();
                if (order.DataSet.Tables[0].Rows.Count == 0)
                {
                    throw new ArgumentException(string.Format("Order {0} not found", orderObjectId), "orderObjectId");
                }
                var orderFragmentId = (Guid)order.DataSet.Tables[0].Rows[0]["OrderID"];

                if (isCommonApproval)
                {
                    var processed = new UpdateQueryCommand(PortalConsts.OrderClassBaseID, "CommonApprovalProcessIsProcessed", "1 AS CommonApprovalProcessIsProcessed", "ID = @OrderId");
                    processed.AsqlParameters.Add("@OrderId", orderFragmentId);
                    processed.Execute();
                }

                var statuses = GetApprovalStatuses(orderFragmentId, bookingIds);
                var undecided = statuses.Where(s => s.Value == BookingApprovalStatus.Open || s.Value == BookingApprovalStatus.InApproval).Select(s => s.Key).ToArray();
                if (autoApproval && undecided.Length > 0)
                {
                    ApprovalTask.CreateApprovalTasks(new ApprovalTaskInfo
                    {
                        OrderID = orderObjectId,
                        CreatorID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                        ServiceBookings = undecided,
                        CreateForOrder = isCommonApproval
                    });
                }
                ApprovalHelper.SetApprovalStatusForBookings(undecided, BookingApprovalStatus.Approved);

                var approved = statuses.Where(s => s.Value == BookingApprovalStatus.Approved).Select(s => s.Key).Concat(undecided).ToArray();
                if (approved.Length > 0)
                {
                    ProvisioningWatcher.StartProvisioningForOrder(orderObjectId, approved);
                }
                else
                {
                    ProvisioningStateHelper.TryToCloseOrder(orderFragmentId);
                }
            }
        }

        /// <summary>
        /// Approves an order, or the given bookings of it, without any decider. workflowId, when
        /// given, is the workflow that approved: bookings that have none yet are tied to it.
        /// </summary>
        public static void AutomaticOrderApprovement(Guid orderObjectId, Guid[] bookingIds, bool forWholeOrder, Guid workflowId, bool autoApproval)
        {
            var bookings = forWholeOrder ? ApprovalHelper.GetOrderBookings(orderObjectId) : (bookingIds ?? new Guid[0]);
            ApprovalLogHelper.Info("Automatic approval of order {0} ({1} booking(s), whole order = {2})", orderObjectId, bookings.Length, forWholeOrder);
            if (workflowId != Guid.Empty && bookings.Length > 0)
            {
                var workflowRef = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID, "WorkflowID", "@WorkflowId AS WorkflowID", "ID IN (@Bookings) AND WorkflowID IS NULL");
                workflowRef.AsqlParameters.Add("@WorkflowId", workflowId);
                workflowRef.AsqlParameters.Add("@Bookings", bookings);
                workflowRef.Execute();
            }
            CompleteApprovalWorkflow(orderObjectId, bookings, forWholeOrder, autoApproval);
        }

        /// <summary>
        /// Ends the approval of an order whose approval tasks were finished: all its bookings.
        /// </summary>
        public static void CompleteOrderApproval(Guid orderObjectId)
        {
            CompleteApprovalWorkflow(orderObjectId, ApprovalHelper.GetOrderBookings(orderObjectId), true, false);
        }

        /// <summary>
        /// Ends the approval of adjustment bookings that were approved when they were created, per
        /// order they belong to.
        /// </summary>
        public static void CompleteAdjustmentOrderApproval(IEnumerable<ServiceBookingInfo> approvedBookings)
        {
            var bookingIds = approvedBookings == null ? new Guid[0] : approvedBookings.Select(b => b.FragmentID).Where(id => id != Guid.Empty).Distinct().ToArray();
            if (bookingIds.Length == 0)
            {
                return;
            }
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, "ID AS BookingID, Order.[Expression-ObjectID] AS OrderObjID")
            {
                Where = "ID IN (@Bookings)"
            };
            request.AsqlParameters.Add("@Bookings", bookingIds);
            request.Load();
            var byOrder = request.DataSet.Tables[0].Rows.Cast<DataRow>()
                .GroupBy(row => ConvertHelper.ParseGuid(row["OrderObjID"], Guid.Empty), row => (Guid)row["BookingID"]);
            foreach (var order in byOrder.Where(o => o.Key != Guid.Empty))
            {
                CompleteApprovalWorkflow(order.Key, order.ToArray(), true, false);
            }
        }

        private static Dictionary<Guid, BookingApprovalStatus> GetApprovalStatuses(Guid orderFragmentId, Guid[] bookingIds)
        {
            var result = new Dictionary<Guid, BookingApprovalStatus>();
            if (bookingIds.Length == 0)
            {
                return result;
            }
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, "ID AS BookingID, ApprovalStatus AS ApprovalStatus")
            {
                Where = "Order = @Order AND ID IN (@Bookings)"
            };
            request.AsqlParameters.Add("@Order", orderFragmentId);
            request.AsqlParameters.Add("@Bookings", bookingIds);
            request.Load();
            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                result[(Guid)row["BookingID"]] = (BookingApprovalStatus)ConvertHelper.ParseInt(row["ApprovalStatus"], 0);
            }
            return result;
        }
    }
}
