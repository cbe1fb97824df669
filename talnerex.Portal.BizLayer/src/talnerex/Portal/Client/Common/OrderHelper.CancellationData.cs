using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Contracts.ServiceManagement.Enum;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// What cancelling or finishing orders and bookings touches, for the wizards that show it before
    /// they do it: the same bookings, approval tasks, workflow instances and activities the
    /// cancellation (Order.CancelOrders/CancelBookings) works on. Each table is named for its class.
    /// </summary>
    public static partial class OrderHelper
    {
        private const string ProcessInstanceClassName = "PLSLProcessInstanceClassBase";
        private const string ActivityClassName = "SPSActivityClassBase";

        /// <summary>
        /// The bookings of the orders (only those still in approval when onlyBookingsInApproval) and
        /// their approval tasks (only undecided ones when onlyUndecidedApprovals), with WorkflowID and
        /// WorkflowBookmark.
        /// </summary>
        public static DataSet GetOrdersBookingsAndApprovals(Guid[] orderObjectIds, bool onlyBookingsInApproval, bool onlyUndecidedApprovals)
        {
            string ordersExpr = AsqlHelper.BuildInCondition("Order.[Expression-ObjectID]", orderObjectIds);
            var requests = new FragmentRequestList();
            requests.Add(new FragmentRequestBase(PortalConsts.ServiceBookingClassName, ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam, "ApprovalStatus")
            {
                Where = onlyBookingsInApproval ? $"{ordersExpr} AND ApprovalStatus = {(int)BookingApprovalStatus.Open}" : ordersExpr
            });
            requests.Add(new FragmentRequestBase(PortalConsts.ApprovalTaskClassName, ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam, "WorkflowID AS WorkflowID, WorkflowBookmark")
            {
                Where = onlyUndecidedApprovals ? $"{ordersExpr} AND T(SPSCommonClassBase).State = {(int)ApprovalTaskState.Undecided}" : ordersExpr
            });
            requests.Load();
            return requests.ListDataSet;
        }

        /// <summary>
        /// [0]: the open workflow instances of the orders' bookings; [1]: the open tasks and change
        /// requests of the bookings (by configuration item or started by their workflows).
        /// </summary>
        public static DataTable[] GetProvisioningData(Guid[] orderObjectIds)
        {
            string bookingsExpr = AsqlHelper.BuildInCondition("Order.[Expression-ObjectID]", orderObjectIds);
            var requests = new FragmentRequestList();
            requests.Add(new FragmentRequestBase(ProcessInstanceClassName, ColumnSelectOption.None, null) { Where = WorkflowsOfBookingsExpression(bookingsExpr) });
            requests.Add(new FragmentRequestBase(ActivityClassName, ColumnSelectOption.None, null) { Where = ActivitiesOfBookingsExpression(bookingsExpr) });
            requests.Load();
            return new[] { requests.ListDataSet.Tables[ProcessInstanceClassName], requests.ListDataSet.Tables[ActivityClassName] };
        }

        /// <summary>
        /// For the bookings: their orders, the bookings, their undecided approval tasks, the open
        /// workflow instances of the bookings and their open tasks and change requests.
        /// </summary>
        public static DataSet GetCancelBookingsData(Guid[] bookingObjectIds)
        {
            string bookingsExpr = AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingObjectIds);
            var requests = new FragmentRequestList();
            requests.Add(new FragmentRequestBase(PortalConsts.OrderClassName, ColumnSelectOption.None, null)
            {
                Where = $"ID IN SUBQUERY(SVCServiceBookingClassBase AS b, b.Order, b.{bookingsExpr})"
            });
            requests.Add(new FragmentRequestBase(PortalConsts.ServiceBookingClassName, ColumnSelectOption.None, null) { Where = bookingsExpr });
            requests.Add(new FragmentRequestBase(PortalConsts.ApprovalTaskClassName, ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam, "WorkflowID AS WorkflowID, WorkflowBookmark")
            {
                Where = $"Bookings[{bookingsExpr}] AND T(SPSCommonClassBase).State = {(int)ApprovalTaskState.Undecided}"
            });
            requests.Add(new FragmentRequestBase(ProcessInstanceClassName, ColumnSelectOption.None, null) { Where = WorkflowsOfBookingsExpression(bookingsExpr) });
            requests.Add(new FragmentRequestBase(ActivityClassName, ColumnSelectOption.None, null) { Where = ActivitiesOfBookingsExpression(bookingsExpr) });
            requests.Load();
            return requests.ListDataSet;
        }

        /// <summary>
        /// The open workflow instances of the orders (approval workflows run for the order), with
        /// those of their bookings (provisioning workflows) when withBookings, as links to open them.
        /// </summary>
        public static IEnumerable<ObjectLinkItem> GetWorkflowInstanceItems(IEnumerable<Guid> orderObjectIds, bool withBookings)
        {
            string orders = AsqlHelper.BuildInCondition(string.Empty, orderObjectIds);
            string related = withBookings
                ? $"(rel.ObjectID {orders} OR rel.ObjectID IN SUBQUERY(SVCServiceBookingClassBase AS booking, booking.[Expression-ObjectID], booking.Order.[Expression-ObjectID] {orders}))"
                : $"rel.ObjectID {orders}";
            var request = new FragmentRequestBase(ProcessInstanceClassName, ColumnSelectOption.None, null)
            {
                Where = $"EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND {related})) AND State IN ({(int)WFEngineWorkflowState.Open}, {(int)WFEngineWorkflowState.Created})"
            };
            request.Load();
            return request.DataSet.Tables[0].Rows.Cast<DataRow>()
                .Select(row => new ObjectLinkItem(ConvertHelper.ParseGuid(row["Expression-ObjectID"]), ConvertHelper.ParseGuid(row["Expression-TypeID"])))
                .ToList();
        }

        // Open or created workflow instances with a booking (bookingsExpr on the booking) among their related objects.
        private static string WorkflowsOfBookingsExpression(string bookingsExpr)
        {
            return $"EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND rel.Type = {(int)WorkflowIntegrationType.IntegrationLib} AND rel.ObjectID IN SUBQUERY(SVCServiceBookingClassBase AS booking, booking.[Expression-ObjectID], booking.{bookingsExpr}))) AND State IN ({(int)WFEngineWorkflowState.Open}, {(int)WFEngineWorkflowState.Created})";
        }

        // Tasks and change requests not yet finished or discarded whose configuration items hold a
        // booking, or that a workflow of a booking started (as Order.Commands finds them for cancelling).
        private static string ActivitiesOfBookingsExpression(string bookingsExpr)
        {
            return $@"(ConfigurationItems.T(SVCServiceBookingClassBase).{bookingsExpr}
OR [Expression-ObjectID] IN SUBQUERY(PLSLProcessInstanceClassRelatedObject AS child, child.ObjectID,
	child.Type = {(int)PortalRelationObjectType.Activity} AND child.[Expression-ObjectID] IN SUBQUERY(PLSLProcessInstanceClassRelatedObject AS root, root.[Expression-ObjectID],
		root.Type = {(int)PortalRelationObjectType.Service} AND root.ObjectID IN SUBQUERY(SVCServiceBookingClassBase AS booking, booking.[Expression-ObjectID], booking.{bookingsExpr}))))
AND T(SPSCommonClassBase).State NOT IN ({(int)CommonStates.Finished}, {(int)CommonStates.Discarded})
AND T(SPSCommonClassBase).TypeID IN ('{SVMConst.TaskTypeId}', '{SVMConst.ChangeRequestTypeId}')";
        }
    }
}
