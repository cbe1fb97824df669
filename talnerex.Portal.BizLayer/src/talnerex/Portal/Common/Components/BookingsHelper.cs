using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// Lookups on bookings the portal pages and the order logic share: the display name of a
    /// booking's instance, the decline of an order or booking (from its closed approval task) and
    /// the bookings cancelled together with given ones.
    /// </summary>
    public static class BookingsHelper
    {
        /// <summary>
        /// The instance (a SPSCommonClassBase fragment of the given type) as its type displays it;
        /// null when the type has no display expression or the instance is unknown.
        /// </summary>
        public static string GetBookingInstanceName(Guid instanceTypeId, Guid instanceId)
        {
            if (instanceTypeId == Guid.Empty || instanceId == Guid.Empty)
            {
                return null;
            }
            string displayExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(instanceTypeId, "DisplayExpression");
            if (string.IsNullOrEmpty(displayExpression))
            {
                return null;
            }
            Guid objectId = ConvertHelper.ParseGuid(ClassReader.GetValue(PortalConsts.CommonClassBase, instanceId, "[Expression-ObjectID]"), Guid.Empty);
            return objectId == Guid.Empty ? null : ObjectReader.GetValue(instanceTypeId, objectId, displayExpression) as string;
        }

        /// <summary>
        /// The latest declining decision on the order's approval tasks.
        /// </summary>
        public static DeclineInfo GetOrderDeclineInfo(Guid orderObjectId)
        {
            return GetDeclineInfo("Order.[Expression-ObjectID] = @Id", orderObjectId);
        }

        /// <summary>
        /// The latest approval task that held the booking and closed without approving it.
        /// </summary>
        public static DeclineInfo GetBookingDeclineInfo(Guid bookingObjectId)
        {
            return GetDeclineInfo("Bookings[[Expression-ObjectID] = @Id] AND NOT ApprovedBookings[[Expression-ObjectID] = @Id]", bookingObjectId);
        }

        private static DeclineInfo GetDeclineInfo(string where, Guid objectId)
        {
            string userDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(PortalConsts.UserClassBase, "DisplayExpression");
            var request = new FragmentRequestBase(PortalConsts.ApprovalTaskClassName, ColumnSelectOption.Custom,
                $"Reason AS Comment, Recipient[{userDisplayExpression}] AS Decider, ApprovalStep, ClosedDate")
            {
                Where = $"{where} AND T({PortalConsts.CommonClassBase}).State = {(int)ApprovalTaskState.Closed} AND " +
                        $"T({PortalConsts.CommonClassBase}).Reason IN ({(int)ApprovalTaskCloseReason.Declined}, {(int)ApprovalTaskCloseReason.DeclinedSomeBookings})"
            };
            request.AsqlParameters.Add("@Id", objectId);
            request.Load();

            DataRow row = request.DataSet.Tables[0].Rows.Cast<DataRow>()
                .OrderByDescending(r => r["ClosedDate"] is DBNull ? DateTime.MinValue : (DateTime)r["ClosedDate"])
                .FirstOrDefault();
            if (row == null)
            {
                return new DeclineInfo();
            }
            return new DeclineInfo
            {
                Reason = row["Comment"] as string,
                User = row["Decider"] as string,
                Step = ConvertHelper.ParseInt(row["ApprovalStep"], 0),
                Date = row["ClosedDate"] is DBNull ? (DateTime?)null : (DateTime)row["ClosedDate"]
            };
        }

        /// <summary>
        /// The bookings (object ids) with their additional installation service bookings, which
        /// are cancelled together with their parent booking.
        /// </summary>
        public static Guid[] GetBookingsToCancelWithRelated(Guid[] bookingObjectIds)
        {
            if (bookingObjectIds == null || bookingObjectIds.Length == 0)
            {
                return bookingObjectIds;
            }
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassName, ColumnSelectOption.Custom, "[Expression-ObjectID] AS ObjectID")
            {
                Where = "AdditionalInstallationService = 1 AND ParentBooking.[Expression-ObjectID] IN (@Parents)"
            };
            request.AsqlParameters.Add("@Parents", bookingObjectIds);
            request.Load();
            var result = new List<Guid>(bookingObjectIds);
            result.AddRange(request.DataSet.Tables[0].Rows.Cast<DataRow>().Select(r => (Guid)r["ObjectID"]));
            return result.Distinct().ToArray();
        }
    }
}
