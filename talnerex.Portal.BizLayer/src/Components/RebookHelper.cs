/*
 * Decides whether delivered bookings can be moved from their current consumer to a new recipient.
 * The public CheckRebook groups the bookings by consumer and checks each group in turn. Each group
 * is widened with its related parent and child bookings and then tested in a fixed order:
 * conflicts with the new recipient's excluding services, required services the new recipient
 * lacks, and other bookings that depend on the moved ones. The first failure is returned together
 * with a map from each booking to its conflicting or dependent bookings, plus display names. The
 * helpers fill shared dictionaries in place rather than returning new ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace talnerex.Portal.BizLayer.Components
{
	public class RebookHelper
	{
        /// <summary>
        /// Passed to the parent/child expansion, so that additional installation services and
        /// bookings linked to an installation booking are not pulled in.
        /// </summary>
        private const string ParentChildBookingsFilter = @"(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0) AND InstallationBooking IS NULL";

        /// <summary>
        /// Builds an ASQL condition for delivered, not uninstalled bookings of order type 10,
        /// optionally narrowed by consumer and cost center. Example: alias "B", recipient r and an
        /// empty cost center give "(B.ProvisioningStatus = n AND B.Uninstalled = 0 AND B.OrderType
        /// = 10 AND B.Consumer = 'r')", where n is the Delivered value.
        /// </summary>
        private static string GetCommonBookingsWhere(Guid recipient, Guid costCenter, string alias = "")
        {
            if (alias == null) alias = String.Empty;
            if (alias.Length > 0)
            {
                alias += ".";
            }

            var whereOrder = new List<string>();

            whereOrder.Add(String.Format("{0}ProvisioningStatus = {1} AND {2}Uninstalled = 0 AND {3}OrderType = 10",
                alias,
                (int)BookingProvisioningStatus.Delivered,
                alias,
                alias));

            // An empty Guid leaves out the filter rather than matching empty values.
            if (recipient != Guid.Empty)
            {
                whereOrder.Add(String.Format("{0}Consumer = '{1}'", alias, recipient));
            }
            if (costCenter != Guid.Empty)
            {
                whereOrder.Add(String.Format("{0}CostCenter = '{1}'", alias, costCenter));
            }


            return "(" + String.Join(" AND ", whereOrder.ToArray()) + ")";
        }

        /// <summary>
        /// Returns true whenever the dictionary ends up non-empty, so entries the caller put in
        /// before the call also count.
        /// </summary>
        internal static bool BookingsHasExcludedBookings(List<Guid> bookingsObjectId, Guid newRecipientId, Dictionary<Guid, List<Guid>> excludedBookingsDictionary, Dictionary<Guid, string> bookingsServiceName)
        {
            if (bookingsObjectId != null && bookingsObjectId.Count > 0)
            {
                GetBookingsExcludingForBookings(excludedBookingsDictionary, bookingsObjectId, newRecipientId, bookingsServiceName);
            }
            return excludedBookingsDictionary.Count > 0;
        }

        private static void GetBookingsExcludingForBookings(Dictionary<Guid, List<Guid>> result, List<Guid> bookingsObjectId, Guid newRecipientId, Dictionary<Guid, string> bookingsServiceName)
        {
            // The exclusion relation is stored with two columns, so the query runs once in each
            // direction to catch exclusions declared on either service.
            GetExcludings(bookingsObjectId,
                          newRecipientId,
                          ref bookingsServiceName,
                          ref result,
                          "ExcludingServices",
                          "RelatedExcludingServices");

            GetExcludings(bookingsObjectId,
                          newRecipientId,
                          ref bookingsServiceName,
                          ref result,
                          "RelatedExcludingServices",
                          "ExcludingServices");
        }

        /// <summary>
        /// Finds delivered bookings of the new recipient whose service is linked, through the
        /// excluding relation, to the service of one of the given bookings. It then records each
        /// match under the given booking it conflicts with.
        /// </summary>
        private static void GetExcludings(List<Guid> bookingsObjectId, Guid newRecipientId, ref Dictionary<Guid, string> bookingsServiceName, ref Dictionary<Guid, List<Guid>> result, string baseColumnName, string relatedColumnName)
        {
            if (bookingsObjectId != null && bookingsObjectId.Count > 0)
            {
                var whereIn = AsqlHelper.BuildInCondition(string.Empty, bookingsObjectId);

                // The base row is a booking of the new recipient; the EXISTS clause matches when
                // its service sits on one side of an exclusion whose other side has a booking
                // among the given ids.
                var where = new StringBuilder();
                where.Append(GetCommonBookingsWhere(newRecipientId, Guid.Empty));
                where.AppendFormat(@"AND EXISTS(SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase] as Excluding, Excluding.ID, 
						Excluding.{0} = base.Service AND Excluding.{1}.Bookings.[Expression-ObjectID] {2}))",
                    baseColumnName,
                    relatedColumnName,
                    whereIn);

                // RelatedBookingID is the subquery's value for the given booking whose service
                // relates to this row. It is taken from the outermost of up to three ParentBooking
                // levels that has a value. BookingObjectID identifies the new recipient's booking.
                var sql = String.Format(@"SUBQUERY(SVCServiceBookingClassBase AS B, 
						ISNULL(B.ParentBooking.ParentBooking.ParentBooking.UsedInTypeSVCServiceBookingType, 
						ISNULL(B.ParentBooking.ParentBooking.UsedInTypeSVCServiceBookingType, 
						ISNULL(B.ParentBooking.UsedInTypeSVCServiceBookingType, B.UsedInTypeSVCServiceBookingType))), B.[Expression-ObjectId] {0} AND B.Service.{1}.Bookings.ID = base.ID) as RelatedBookingID", whereIn, relatedColumnName);

                sql += ",[Expression-ObjectID] as BookingObjectID";

                FragmentRequestBase req = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.Required, sql);
                req.Where = where.ToString();
                req.Load();
                FillRelatedBookingsRequiredForRebook(req.DataSet.Tables[0], bookingsObjectId, result, bookingsServiceName);
            }
        }

        /// <summary>
        /// Collects bookings of the old recipient that provide services required by the given
        /// bookings and for which the new recipient has no delivered booking of the same service.
        /// Returns true only when nothing was collected, so the dictionary must be empty on entry.
        /// </summary>
        internal static bool NewUserHasRequiredBookingsInstalled(List<Guid> bookingObjectIds, Guid oldRecipientId, Guid newRecipientId,
            Dictionary<Guid, List<Guid>> requiredBookingsDictionary, Dictionary<Guid, string> bookingsServiceName)
        {
            if (bookingObjectIds != null && bookingObjectIds.Count > 0)
            {
                var whereIn = AsqlHelper.BuildInCondition(string.Empty, bookingObjectIds);

                // The first clause selects the old recipient's bookings of required services; the
                // NOT EXISTS clause drops those the new recipient already has.
                var where = new StringBuilder();
                where.Append(GetCommonBookingsWhere(oldRecipientId, Guid.Empty));

                where.AppendFormat(@" AND EXISTS(SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] as Req, Req.ID, 
						Req.RelatedRequiredServices = base.Service AND Req.RequiredServices.Bookings.[Expression-ObjectID] {0}))",
                    whereIn);

                where.AppendFormat(@" AND NOT EXISTS(SUBQUERY(SVCServiceBookingClassBase As B, B.ID, 
						{0} AND B.Service = base.Service))", GetCommonBookingsWhere(newRecipientId, Guid.Empty, "B"));

                var sql = String.Format(@"SUBQUERY(SVCServiceBookingClassBase AS B, 
	ISNULL(B.ParentBooking.ParentBooking.ParentBooking.UsedInTypeSVCServiceBookingType, 
		ISNULL(B.ParentBooking.ParentBooking.UsedInTypeSVCServiceBookingType, 
			ISNULL(B.ParentBooking.UsedInTypeSVCServiceBookingType, B.UsedInTypeSVCServiceBookingType))), B.UsedInTypeSVCServiceBookingType {0} AND B.Service.RequiredServices.Bookings.ID = base.ID) as RelatedBookingID", whereIn);

                sql += ",[Expression-ObjectID] as BookingObjectID";

                FragmentRequestBase req = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.Required, sql);
                req.Where = where.ToString();
                req.Load();
                FillRelatedBookingsRequiredForRebook(req.DataSet.Tables[0], bookingObjectIds, requiredBookingsDictionary, bookingsServiceName);
            }
            return requiredBookingsDictionary.Count == 0;
        }

        /// <summary>
        /// Adds, from Order, the bookings that depend on the given ones for the old recipient.
        /// Entries already present keep their lists. The result is then widened with parent and
        /// child bookings. Returns true when the distinct ids across keys and values outnumber the
        /// bookings being moved.
        /// </summary>
        internal static bool BookingsAreRequiredForOtherBookings(List<Guid> bookingObjectIds, Guid oldRecipientId, Dictionary<Guid, List<Guid>> bookingsWhereBookingsRequiredDictionary,
            Dictionary<Guid, string> bookingsServiceName)
        {
            if (bookingObjectIds != null && bookingObjectIds.Count > 0)
            {
                var requirementsDictionary = Order.GetBookingsWhereCurrentIsRequired(new RelatedBookingsRequestInfo()
                {
                    BookingIds = bookingObjectIds.ToArray(),
                    UserId = oldRecipientId,
                    CheckRelated = true
                });


                requirementsDictionary.ToList().ForEach(kv =>
                {
                    if (!bookingsWhereBookingsRequiredDictionary.ContainsKey(kv.Key))
                    {
                        bookingsWhereBookingsRequiredDictionary.Add(kv.Key, kv.Value);
                    }
                });

                FillRelatedBookingsRequiredForRebook(bookingObjectIds, bookingsWhereBookingsRequiredDictionary, bookingsServiceName);
            }

            // Keys and values are merged into one distinct list so an id that is both key and
            // dependent is counted once.
            var allBookingsWithRelated = new List<Guid>(bookingsWhereBookingsRequiredDictionary.Keys);
            bookingsWhereBookingsRequiredDictionary.Values.ToList().ForEach(bookWithRelated => bookWithRelated.ForEach(
                                                                                  bookingObjectId =>
                                                                                      {
                                                                                          if(!allBookingsWithRelated.Contains(bookingObjectId))
                                                                                              allBookingsWithRelated.Add(bookingObjectId);
                                                                                      }));


            // Example: moving [A] with {A: [C]} gives the set {A, C}; 2 > 1, so a requirement is
            // reported.
            return bookingObjectIds != null && bookingObjectIds.Count < allBookingsWithRelated.Count;
        }

        /// <summary>
        /// Groups query rows as related booking → bookings that conflict with or are required by
        /// it, then widens each group with parent and child bookings.
        /// </summary>
        private static void FillRelatedBookingsRequiredForRebook(DataTable tbl, List<Guid> bookingObjectIds, Dictionary<Guid, List<Guid>> bookingsWhereBookingsRequiredDictionary,
            Dictionary<Guid, string> bookingsServiceName)
        {
            foreach (DataRow row in tbl.Rows)
            {
                // Rows where the subquery found no related booking are ignored.
                if (row["RelatedBookingID"] is DBNull) continue;

                Guid bookingObjectId = (Guid)row["BookingObjectID"];
                Guid relatedBookingObjectId = (Guid)row["RelatedBookingID"];

                // Bookings that are part of the move are never reported, because they move
                // together with the booking that needs them.
                if(bookingObjectIds.Contains(bookingObjectId))continue;

                List<Guid> requiredBookingIds;
                if (!bookingsWhereBookingsRequiredDictionary.TryGetValue(relatedBookingObjectId, out requiredBookingIds))
                {
                    requiredBookingIds = new List<Guid>();
                    bookingsWhereBookingsRequiredDictionary.Add(relatedBookingObjectId, requiredBookingIds);
                }
                requiredBookingIds.Add(bookingObjectId);
            }
            FillRelatedBookingsRequiredForRebook(bookingObjectIds, bookingsWhereBookingsRequiredDictionary, bookingsServiceName);
        }

        /// <summary>
        /// For every group, adds the parent and child bookings of its members and records their
        /// service names. Names already recorded are kept, and ids being moved or already listed
        /// are not added again.
        /// </summary>
        private static void FillRelatedBookingsRequiredForRebook(List<Guid> bookingObjectIds, Dictionary<Guid, List<Guid>> bookingsWhereBookingsRequiredDictionary,
            Dictionary<Guid, string> bookingsServiceName)
        {
            foreach (var kv in bookingsWhereBookingsRequiredDictionary)
            {
                Dictionary<Guid, string> withRelatedNames;
                Order.GetBookingsObjectIdWithRelatedParentAndChild(kv.Value.ToArray(), ParentChildBookingsFilter, out withRelatedNames);
                foreach (var tpair in withRelatedNames)
                {
                    var id = tpair.Key;
                    if (!bookingsServiceName.ContainsKey(id))
                    {
                        bookingsServiceName.Add(id, tpair.Value);
                    }

                    if (!bookingObjectIds.Contains(id) && !kv.Value.Contains(id))
                    {
                        kv.Value.Add(id);
                    }
                }
            }
        }

		/// <summary>
		/// Widens the bookings with related parent and child bookings, then runs the three checks
		/// in order and stops at the first failure. If the widening leaves nothing, the result is
		/// returned as constructed.
		/// </summary>
		private static CheckRebookInfo CheckRebook(Guid[] bookingsObjectId, Guid oldRecipientId, Guid newRecipientId)
		{
			CheckRebookInfo result = new CheckRebookInfo();
			if (bookingsObjectId != null && bookingsObjectId.Length > 0)
			{
                Dictionary<Guid, string> withRelated;
                bookingsObjectId = Order.GetBookingsObjectIdWithRelatedParentAndChild(bookingsObjectId, ParentChildBookingsFilter, out withRelated);
                if (bookingsObjectId.Length != 0)
                {
                    result.Result = CheckRebookResult.CanRebook;
                    List<Guid> bookingObjectIds = new List<Guid>(bookingsObjectId);

                    // One dictionary is shared by all three checks. Each check returns early when
                    // it leaves entries behind, so every later check starts with it empty, which
                    // NewUserHasRequiredBookingsInstalled relies on.
                    Dictionary<Guid, List<Guid>> bookingsRelations = new Dictionary<Guid, List<Guid>>();
                    if (BookingsHasExcludedBookings(bookingObjectIds, newRecipientId, bookingsRelations, withRelated))
                    {
                        result.Result = CheckRebookResult.ExcludedBookings;
                        result.BookingsRelations = bookingsRelations;
                        result.BookingsServiceName = withRelated;
                        return result;
                    }

                    // The check returns false when required bookings are missing, hence the
                    // negation.
                    if (!NewUserHasRequiredBookingsInstalled(bookingObjectIds, oldRecipientId, newRecipientId, bookingsRelations, withRelated))
                    {
                        result.Result = CheckRebookResult.RequiredBookingsHasNotFound;
                        result.BookingsRelations = bookingsRelations;
                        result.BookingsServiceName = withRelated;
                        return result;
                    }

                    if (BookingsAreRequiredForOtherBookings(bookingObjectIds, oldRecipientId, bookingsRelations, withRelated))
                    {
                        result.Result = CheckRebookResult.BookingsRequirementsFound;
                        result.BookingsRelations = bookingsRelations;
                        result.BookingsServiceName = withRelated;
                        return result;
                    }
                }
			}
			return result;
		}

	    /// <summary>
	    /// Each consumer's bookings are checked with that consumer as the old recipient. The first
	    /// non-CanRebook result is returned. Otherwise the last group's result is returned, or a
	    /// fresh CheckRebookInfo when the input is null, empty or matches no rows.
	    /// </summary>
	    public static CheckRebookInfo CheckRebook(Guid[] bookingsObjectId, Guid newRecipientId)
	    {
	        var result = new CheckRebookInfo();
            var groupRecipientBookings = GroupBookingsByRecipient(bookingsObjectId);
            if (groupRecipientBookings.Keys.Count > 0)
            {
                foreach (var keyValue in groupRecipientBookings)
                {
                    result = CheckRebook(keyValue.Value.ToArray(), keyValue.Key, newRecipientId);
                    if (result.Result != CheckRebookResult.CanRebook)
                    {
                        return result;
                    }
                }
            }
            return result;
	    }

        /// <summary>
        /// Loads the consumer of each given booking and maps consumer → distinct booking object
        /// ids.
        /// </summary>
        private static Dictionary<Guid, List<Guid>> GroupBookingsByRecipient(Guid[] bookingsObjectId)
        {
            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();
            if (bookingsObjectId != null && bookingsObjectId.Length > 0)
            {
                var req = new FragmentRequestBase("SVCServiceBookingClassBase",
                    ColumnSelectOption.Required, "[Expression-ObjectID], Consumer")
                {
                    Where = AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingsObjectId)
                };

                req.Load();
                var rows = req.DataSet.Tables[0].Rows;
                foreach (DataRow row in rows)
                {
                    var bookingId = Valnonex.Common.ConvertHelper.ParseGuid(row["Expression-ObjectID"], Guid.Empty);
                    // A consumer value that cannot be parsed falls back to Guid.Empty, so such
                    // bookings share one group.
                    var consumerId = Valnonex.Common.ConvertHelper.ParseGuid(row["Consumer"], Guid.Empty);

                    var alreadyExists = result.ContainsKey(consumerId);
                    var items = alreadyExists ? result[consumerId] : new List<Guid>();

                    // Duplicate ids in the input or the result set are stored once per consumer.
                    if (!items.Contains(bookingId))
                    {
                        items.Add(bookingId);
                    }

                    if (alreadyExists)
                    {
                        result[consumerId] = items;
                    }
                    else
                    {
                        result.Add(consumerId, items);
                    }
                }
            }

            return result;
        }
	}
}
