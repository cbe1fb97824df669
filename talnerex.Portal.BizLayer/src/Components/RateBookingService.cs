/*
 * Records user ratings for delivered service bookings and keeps a per-service rating summary
 * (average and count) up to date. RateBookings loads each booking, accepts it only when its
 * provisioning status is Delivered, stores a rating fragment on it and saves it. It then resolves
 * the booking's service object and recalculates the summary from every stored positive rating of
 * that service. The new rating must be saved before the summary query runs, because the query
 * reads ratings from the database. The recalculation and write of the summary run under a static
 * lock that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;
using Valnonex.Common;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    internal class RateBookingService
    {
        /// <summary>
        /// Read once per instance. When set, ratings are still stored, but with rate 0, and the
        /// summary query excludes rate 0.
        /// </summary>
        private readonly bool _disableOrderRating;

        /// <summary>
        /// Static, so every instance in the process uses the same lock around reading,
        /// recalculating and writing a service's summary fragment.
        /// </summary>
        public static readonly object LockObject = new object();

        /// <summary>
        /// These names serve both as fragment names on SPS objects and as table names in their data
        /// sets; the rating and booking names also appear literally in the summary SQL.
        /// </summary>
        private readonly string _ratingSummaryDataDefinition = "SPSRatingSummaryClassBase";
        private readonly string _ratingDataDefinition = "SPSRatingClassBase";
        private readonly string _bookingDataDefinition = "SVCServiceBookingClassBase";

        public RateBookingService()
        {
            _disableOrderRating = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating;
        }

        public void RateBooking(RatingInfo rateInfo)
        {
            // A single rating goes through the batch path so it gets the same status check; the
            // cast converts the rate to int.
            RateBookings(new Guid[] {rateInfo.Id}, (int) rateInfo.Rate, rateInfo.Comments);
        }

        public void RateBookings(IEnumerable<Guid> bookings, int rate, string comments)
        {
            // All loading and saving for the batch runs inside one security context, which is
            // disposed after the last booking.
            using (new SpsBizLogicSecurityContext())
            {
                foreach (var bookingId in bookings)
                {
                    var bookingObjectTable = ObjectRequest.GetSPSObject(PortalConsts.ServiceBookingTypeID, bookingId);
                    // Ids that resolve to no object are skipped without error.
                    if (bookingObjectTable == null) continue;

                    // A missing or unparsable status falls back to 0; only a value equal to
                    // Delivered passes the next check.
                    var provisioningStatus = (BookingProvisioningStatus) ConvertHelper.ParseInt(
                        bookingObjectTable[_bookingDataDefinition]["ProvisioningStatus"], 0);

                    if (provisioningStatus != BookingProvisioningStatus.Delivered) continue;

                    int userRate = _disableOrderRating ? 0 : rate;

                    // Saving the rating first matters: CalculateServiceRatingSummary reads stored
                    // ratings, so a rating that is not yet persisted would be missing from the new
                    // average.
                    AddRatingFragment(bookingObjectTable, userRate, comments, true);
                    AddServiceRatingSummary(bookingObjectTable, userRate, true);
                }
            }
        }

        /// <summary>
        /// Builds a rating fragment from the current interactive principal, the rate, the UTC time
        /// and the optional comments. Without updateSpsObject the fragment is only attached, and
        /// the caller must call Update to persist it.
        /// </summary>
        public void AddRatingFragment(SPSObject spsObject, int rate, string comments, bool updateSpsObject = false)
        {
            var fragment = spsObject.CreateFragment(_ratingDataDefinition);
            // The User field is left unset when the current identity has no user fragment.
            if (SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID != Guid.Empty)
            {
                fragment["User"] = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }
            fragment["Rate"] = rate;
            fragment["CreatedDate"] = DateTime.UtcNow;
            if (!String.IsNullOrEmpty(comments))
            {
                fragment["Comments"] = comments;
            }

            spsObject.AddFragment(_ratingDataDefinition, fragment);

            if (updateSpsObject)
            {
                spsObject.Update();
            }
        }

        private void AddServiceRatingSummary(SPSObject bookingSpsObject, int rate, bool updateSpsObject = true)
        {
            Guard.NullArgument(bookingSpsObject, "bookingSpsObject");

            // Resolving the service takes a query, and it runs before the lock so that query does
            // not hold the lock.
            ServiceInfo serviceInfo = GetServiceInfo(bookingSpsObject);
            lock (LockObject)
            {
                // When the booking has no service, or its object or type id could not be resolved,
                // nothing is loaded or saved.
                if (serviceInfo.ObjectID != Guid.Empty && serviceInfo.TypeID != Guid.Empty)
                {
                    var serviceObjectSpsObject = ObjectRequest.GetSPSObject(serviceInfo.TypeID, serviceInfo.ObjectID);
                    // Service types whose data set has no summary table get no summary, but the
                    // object is still updated when updateSpsObject is set.
                    if (serviceObjectSpsObject.ObjectDataSet.Tables.Contains(_ratingSummaryDataDefinition))
                    {
                        var ratingSummaryInfo = CalculateServiceRatingSummary(serviceInfo.ID);
                        // A service keeps one summary fragment, which is created on the first
                        // rating and overwritten after that.
                        if (serviceObjectSpsObject.GetFragmentCount(_ratingSummaryDataDefinition) == 0)
                        {
                            serviceObjectSpsObject.AddFragment(_ratingSummaryDataDefinition,
                                serviceObjectSpsObject.CreateFragment(_ratingSummaryDataDefinition));
                        }

                        serviceObjectSpsObject[_ratingSummaryDataDefinition]["Average"] = ratingSummaryInfo.Average;
                        serviceObjectSpsObject[_ratingSummaryDataDefinition]["Count"] = ratingSummaryInfo.Count;
                    }
                    if (updateSpsObject)
                    {
                        serviceObjectSpsObject.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the booking's Service id, then loads that service row to get its object id. The
        /// type id comes from whichever UsedInType column ServiceHelper picks. If the service id is
        /// empty or the row is not found, ObjectID and TypeID stay Guid.Empty.
        /// </summary>
        private ServiceInfo GetServiceInfo(SPSObject bookingSpsObject)
        {
            Guard.NullArgument(bookingSpsObject, "bookingSpsObject");

            ServiceInfo result = new ServiceInfo();
            result.ID = ConvertHelper.ParseGuid(bookingSpsObject[_bookingDataDefinition]["Service"], Guid.Empty);
            if (result.ID != Guid.Empty)
            {
                FragmentRequestBase requestBase = new FragmentRequestBase(PortalConsts.ServiceClassBaseID,
                    ColumnSelectOption.Required,
                    "ID, [Expression-ObjectID] as ObjectID, UsedInTypeSPSArticleTypeService," +
                    "UsedInTypeSVCServiceTypeBundle, UsedInTypeSVCServiceTypeConfigGroup, UsedInTypeSPSArticleTypeGroup")
                {
                    Where = string.Format("ID = '{0}'", result.ID)
                };

                requestBase.Load();
                if (requestBase.DataSet.Tables.Count > 0 && requestBase.DataSet.Tables[0].Rows.Count > 0)
                {
                    var row = requestBase.DataSet.Tables[0].Rows[0];
                    result.ObjectID = ConvertHelper.ParseGuid(row["ObjectID"], Guid.Empty);
                    result.TypeID = ServiceHelper.GetServiceTypeByUsedInType(row, null);
                }
            }
            return result;
        }

        /// <summary>
        /// Averages all ratings above 0 across every booking of the service. Example: stored rates
        /// 4, 5 and 0 give Average 4.5 and Count 2, because the 0 is filtered out.
        /// </summary>
        private RatingSummaryInfo CalculateServiceRatingSummary(Guid serviceId)
        {
            RatingSummaryInfo result = new RatingSummaryInfo();
            try
            {
                using (var transaction = new SPSTransactionScope())
                {
                    using (DbDataReader sqlDataReader = talnerex.SPS.DataLayer.Command.DirectDbCommand.ExecuteReader(command =>
                        command.CommandText =
                            $@"SELECT AVG(CAST(R.Rate AS float)) as Average, COUNT(R.ID) as RateCount
FROM SPSRatingClassBase R inner join SVCServiceBookingClassBase B ON R.[Expression-ObjectID] = B.[Expression-ObjectID] 
WHERE R.Rate > 0 AND B.Service = '{serviceId}'"))
                    {
                        int averageOrdinal = sqlDataReader.GetOrdinal("Average");
                        int countOrdinal = sqlDataReader.GetOrdinal("RateCount");
                        // An aggregate query without GROUP BY returns exactly one row, so a single
                        // Read is enough.
                        sqlDataReader.Read();
                        // Average is computed and read as a floating-point value, so fractions are
                        // kept. With no counted ratings AVG yields NULL, which is stored as 0.
                        result.Average = (float)(sqlDataReader.IsDBNull(averageOrdinal) ? 0 : sqlDataReader.GetDouble(averageOrdinal));
                        result.Count = sqlDataReader.GetInt32(countOrdinal);
                    }
                    transaction.Complete();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the caller's loop stops at this booking.
                LogHelper.WriteFormat(LogType.ERROR, "Error on getting booking rating. " + ex.Message, new object[] { ex });
                throw;
            }
            return result;
        }
    }
}
