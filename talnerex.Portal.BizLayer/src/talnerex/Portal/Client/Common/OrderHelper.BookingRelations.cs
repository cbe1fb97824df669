using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;
using Order = talnerex.Portal.BizLayer.Components.Order;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// How the bookings of an order hang together, for deciding them together: required
    /// bookings, additional installation services and the two halves of an adjustment. Each map
    /// goes from a booking to the bookings tied to it; returnObjectId chooses object ids instead
    /// of fragment ids.
    /// </summary>
    public static partial class OrderHelper
    {
        public static Dictionary<Guid, Guid[]> BuildRequiredBookingsRelations(string whereExp, Guid orderRecipient, bool returnObjectId)
        {
            return Order.BuildRequiredBookingsRelations(whereExp, orderRecipient, returnObjectId);
        }

        public static Dictionary<Guid, Guid[]> BuildRequiredBookingsRelations(string whereExp, Guid orderRecipient, bool returnObjectId, bool addRequiredBookingToParent)
        {
            return Order.BuildRequiredBookingsRelations(whereExp, orderRecipient, returnObjectId, addRequiredBookingToParent);
        }

        /// <summary>
        /// Each booking matching the where expression to its additional installation service
        /// bookings (child bookings flagged as additional installation service).
        /// </summary>
        public static Dictionary<Guid, Guid[]> BuildAdditonalBookingsRelations(string whereExp, bool returnObjectId)
        {
            var parents = DALHelper.ConverTableToGuidArray(FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID", whereExp), "ID");
            if (parents.Length == 0)
                return new Dictionary<Guid, Guid[]>();

            var columns = returnObjectId
                ? "[Expression-ObjectID] AS ID, ParentBooking.[Expression-ObjectID] AS Related"
                : "ID, ParentBooking AS Related";
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, columns)
            {
                Where = "AdditionalInstallationService = 1 AND ParentBooking IN (@Parents)"
            };
            request.AsqlParameters.Add("@Parents", parents);
            request.Load();
            return request.DataSet.Tables[0].Rows.Cast<DataRow>()
                .GroupBy(row => (Guid)row["Related"], row => (Guid)row["ID"])
                .ToDictionary(g => g.Key, g => g.Distinct().ToArray());
        }

        /// <summary>
        /// For an adjustment order, each booking to the booking it adjusts and back, since both
        /// halves are decided together.
        /// </summary>
        public static Dictionary<Guid, Guid[]> BuildAdjustmentBookingsRelations(Guid orderObjectId, bool returnObjectId)
        {
            var columns = returnObjectId
                ? "[Expression-ObjectID] AS ID, AdjustmentBooking.[Expression-ObjectID] AS Related"
                : "ID, AdjustmentBooking AS Related";
            var request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.Custom, columns)
            {
                Where = "Order.[Expression-ObjectID] = @OrderId AND AdjustmentBooking IS NOT NULL"
            };
            request.AsqlParameters.Add("@OrderId", orderObjectId);
            request.Load();

            var result = new Dictionary<Guid, List<Guid>>();
            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                var id = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
                var related = ConvertHelper.ParseGuid(row["Related"], Guid.Empty);
                if (id == Guid.Empty || related == Guid.Empty)
                    continue;
                AddRelation(result, id, related);
                AddRelation(result, related, id);
            }
            return result.ToDictionary(r => r.Key, r => r.Value.ToArray());
        }

        private static void AddRelation(Dictionary<Guid, List<Guid>> relations, Guid from, Guid to)
        {
            if (!relations.TryGetValue(from, out var list))
            {
                list = new List<Guid>();
                relations.Add(from, list);
            }
            if (!list.Contains(to))
                list.Add(to);
        }
    }
}
