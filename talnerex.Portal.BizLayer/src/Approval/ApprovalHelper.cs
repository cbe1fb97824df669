using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.BizLogic.Common.Components;
using Valnonex.Resources;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Query;
using AsqlHelper = Valnonex.Common.AsqlHelper;

namespace talnerex.Portal.BizLayer.Approval
{
    /// <summary>
    /// Reads who has to decide what: the open approval tasks of a user, the bookings that still
    /// wait for his decision, and sets the approval status of bookings. A user decides for himself
    /// and for everyone he stands in for (his representatives), directly or through a role.
    /// </summary>
    public static class ApprovalHelper
    {
        // Bookings not decided yet: still open, or in an approval that has not ended.
        private static readonly string NotDecidedBookingCondition = string.Format("base.ApprovalStatus IN ({0}, {1})",
            (int)BookingApprovalStatus.Open, (int)BookingApprovalStatus.InApproval);

        /// <summary>
        /// Gets a text of the approval resources (auto approval comments and the like).
        /// </summary>
        public static string GetResourceString(string key)
        {
            return GRM.GetString(typeof(ApprovalHelper), key);
        }

        /// <summary>
        /// The user and every user he stands in for as proxy person.
        /// </summary>
        public static List<Guid> GetUserRepresentatives(Guid userId)
        {
            return ProxyPerson.GetUserRepresentatives(userId);
        }

        /// <summary>
        /// Object ids of the open approval tasks of an order that the user (or someone he stands in
        /// for) has to decide.
        /// </summary>
        public static Guid[] GetActiveApprovalTasksAssignedToUser(Guid orderId, Guid userId)
        {
            var request = new FragmentRequestBase(PortalConsts.ApprovalClassBaseID, ColumnSelectOption.Custom, "[Expression-ObjectID] AS TaskObjID")
            {
                Where = string.Format("Order.[Expression-ObjectID] = @OrderId AND T(SPSCommonClassBase).State = {0} AND {1}",
                    (int)ApprovalTaskState.Open, WorkplaceExpressions.GetUsersApprovalsWhereExpressions(GetUserRepresentatives(userId), string.Empty))
            };
            request.AsqlParameters.Add("@OrderId", orderId);
            request.Load();
            return DALHelper.ConverTableToGuidArray(request.DataSet.Tables[0], "TaskObjID").Distinct().ToArray();
        }

        /// <summary>
        /// Fragment ids of all bookings of an order.
        /// </summary>
        public static Guid[] GetOrderBookings(Guid orderObjectId)
        {
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, "ID AS BookingID")
            {
                Where = "Order.[Expression-ObjectID] = @OrderId"
            };
            request.AsqlParameters.Add("@OrderId", orderObjectId);
            request.Load();
            return DALHelper.ConverTableToGuidArray(request.DataSet.Tables[0], "BookingID");
        }

        /// <summary>
        /// Fragment ids of the bookings of an approval task that the task has not decided yet: the
        /// task holds them, has not approved them, and they are neither approved nor declined.
        /// </summary>
        public static Guid[] GetApprovalTaskNotDecidedBookings(Guid approvalObjectId)
        {
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, "ID AS BookingID")
            {
                Where = NotDecidedBookingCondition +
                        " AND EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS r, r.ID, r.ApprovalTasks = base.ID AND r.Bookings.[Expression-ObjectID] = @TaskId))" +
                        " AND NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0] AS a, a.ID, a.ApprovedByTasks = base.ID AND a.ApprovedBookings.[Expression-ObjectID] = @TaskId))"
            };
            request.AsqlParameters.Add("@TaskId", approvalObjectId);
            request.Load();
            return DALHelper.ConverTableToGuidArray(request.DataSet.Tables[0], "BookingID");
        }

        /// <summary>
        /// Fragment ids of the bookings of an order that wait for the user's decision.
        /// </summary>
        public static HashSet<Guid> GetOrderBookingsWaitedForUserDecision(Guid orderObjectId, Guid userId)
        {
            var parameters = new AsqlParameterCollection();
            parameters.Add("@OrderId", orderObjectId);
            var bookings = GetUserBookingsWaitingForDecision(userId, "Order.[Expression-ObjectID] = @OrderId", parameters);
            return new HashSet<Guid>(bookings == null ? Enumerable.Empty<Guid>() : bookings.Keys);
        }

        /// <summary>
        /// Bookings matching the where expression that wait for the user's decision, each mapped to
        /// the object id of its order. A booking waits when it is not decided yet and an open
        /// approval task of the user (or of someone he stands in for, or of one of their roles)
        /// holds it without having approved it. Without a user there is nothing to decide: null.
        /// </summary>
        public static Dictionary<Guid, Guid> GetUserBookingsWaitingForDecision(Guid userId, string whereExpression, AsqlParameterCollection whereParameters = null)
        {
            if (userId == Guid.Empty)
            {
                return null;
            }
            var where = new List<string>();
            if (!string.IsNullOrWhiteSpace(whereExpression))
            {
                where.Add("(" + whereExpression + ")");
            }
            where.Add(NotDecidedBookingCondition);
            where.Add(string.Format("EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS r, r.ID, r.ApprovalTasks = base.ID AND r.Bookings.T(SPSCommonClassBase).State = {0} AND " +
                                    "r.Bookings.ID IN SUBQUERY(SVCApprovalTaskClassBase AS Approval, Approval.ID, {1}) AND " +
                                    "NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0] AS a, a.ID, a.ApprovedByTasks = base.ID AND a.ApprovedBookings = r.Bookings))))",
                (int)ApprovalTaskState.Open, WorkplaceExpressions.GetUsersApprovalsWhereExpressions(GetUserRepresentatives(userId), "Approval")));

            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, "ID AS BookingID, Order.[Expression-ObjectID] AS OrderObjID")
            {
                Where = string.Join(" AND ", where)
            };
            if (whereParameters != null)
            {
                request.AsqlParameters.AddRange(whereParameters);
            }
            request.Load();

            var result = new Dictionary<Guid, Guid>();
            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                var bookingId = Valnonex.Common.ConvertHelper.ParseGuid(row["BookingID"], Guid.Empty);
                if (bookingId != Guid.Empty && !result.ContainsKey(bookingId))
                {
                    result.Add(bookingId, Valnonex.Common.ConvertHelper.ParseGuid(row["OrderObjID"], Guid.Empty));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the approval status of bookings (fragment ids).
        /// </summary>
        public static void SetApprovalStatusForBookings(IEnumerable<Guid> bookingIds, BookingApprovalStatus status)
        {
            var ids = bookingIds == null ? new Guid[0] : bookingIds.Distinct().ToArray();
            if (ids.Length == 0)
            {
                return;
            }
            var command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID, "ApprovalStatus", "@Status AS ApprovalStatus",
                AsqlHelper.BuildInCondition("ID", ids));
            command.AsqlParameters.Add("@Status", (int)status);
            command.Execute();
        }
    }
}
