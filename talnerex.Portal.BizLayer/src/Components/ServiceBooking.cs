/*
 * Creates service bookings that were found missing, with fixed approval and provisioning states
 * and prices taken from each service's data, and then raises compliance-rule events for recipients
 * and cost-center deciders. The service rows are loaded once for all requested bookings, in chunks
 * of up to 1000 IDs. A private copy of the service info is made for each booking, and the booking
 * object is saved. The new booking's IDs are collected for the notification pass, which runs only
 * after every booking has been produced. The class can also set the accounting state of existing
 * bookings, and it can queue the creation as a background work item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using ConvertHelper = Valnonex.Common.ConvertHelper;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.BizLayer.Components.DetectDemand;
using talnerex.Portal.BizLayer.Processing;
using talnerex.Portal.BizLayer.Processing.WorkItems;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Common.DataContracts;

using Valnonex.Common;
using AsqlHelper = Valnonex.Common.AsqlHelper;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Klasse zur Erzeugung von ServiceBooking Objekten
    /// </summary>
    public static class ServiceBooking
    {
        /// <summary>
        /// Compliance-rule IDs passed to ComplianseRuleHelper.RaiseCREvent. The two "Inform" IDs
        /// are for installation bookings; the two "InformUninstall" IDs are for uninstallation
        /// bookings. Each pair has one ID for consumers and one for cost-center deciders.
        /// </summary>
        private static readonly Guid _informConsumersCrId = new Guid("bcf57747-f6bb-df11-49b2-00261890e11f");
        private static readonly Guid _informDeciderCrId = new Guid("6c498fc1-f8bb-df11-49b2-00261890e11f");
        private static readonly Guid _informUninstallConsumersCrId = new Guid("BDBEC6D3-FBDC-E311-6082-D43D7E57185C");
        private static readonly Guid _informUninstallDeciderCrId = new Guid("ED605D28-FEDC-E311-6082-D43D7E57185C");

        /// <summary>
        /// ToArray walks the whole lazy sequence, so every booking is created and the
        /// compliance-rule events are raised before this method returns. The array holds the input
        /// Ids, in input order.
        /// </summary>
        public static Guid[] CreateMissingBookings(MissingBookingInfo[] missingBookings)
        {
            return CreateEnumerableMissingBookings(missingBookings).ToArray();
        }

        /// <summary>
        /// Lazy: no booking is created until the caller enumerates. The notification events are
        /// raised only when enumeration runs to the end, so a caller that stops early skips them.
        /// Each returned value is the FragmentID, which equals MissingBookingInfo.Id.
        /// </summary>
        public static IEnumerable<Guid> CreateEnumerableMissingBookings(MissingBookingInfo[] missingBookings)
        {
            return EnumerateCreateMissingBookings(missingBookings).Select(bi => bi.FragmentID);
        }

        /// <summary>
        /// Updates the AccountingStatus of every booking whose object ID is in bookingIds. A
        /// non-zero status also stamps AccountedDate with the database's GetDate(); status 0 leaves
        /// AccountedDate as it is. For example, a status whose value is 2 produces the select list
        /// "2 as AccountingStatus, GetDate() as AccountedDate".
        /// </summary>
        public static void SetBookingsAccountingState(Guid[] bookingIds, BookingAccountingStatus status)
        {
            string fieldNames, values;
            if (Convert.ToInt32(status) != 0)
            {
                fieldNames = "AccountingStatus, AccountedDate ";
                values = string.Format("{0} as AccountingStatus, GetDate() as AccountedDate", Convert.ToInt32(status));
            }
            else
            {
                fieldNames = "AccountingStatus";
                values = string.Format("{0} as AccountingStatus", Convert.ToInt32(status));
            }

            var command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,
                fieldNames, values, AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingIds));
            // When an SPS transaction is already active, the update joins it and the caller
            // commits. Otherwise the command opens and commits its own ReadCommitted transaction.
            if (SPSTransaction.Current != null)
                command.Execute();
            else
            {
                command.BeginTransaction(IsolationLevel.ReadCommitted);
                command.Execute();
                command.CommitTransaction();
            }
        }

        /// <summary>
        /// Iterator that creates the bookings and then raises the notifications. A null array
        /// yields nothing and raises no events.
        /// </summary>
        private static IEnumerable<ServiceBookingInfo> EnumerateCreateMissingBookings(MissingBookingInfo[] missingBookings)
        {
            // These lists receive FragmentIDs, split by installation and uninstallation. They feed
            // the cost-center decider query, which matches on the booking fragment ID.
            List<Guid> createdBookingsId = new List<Guid>();
            List<Guid> createdUninstallBookingsId = new List<Guid>();
            if (missingBookings != null)
            {
                List<Guid> servicesId = new List<Guid>();
                List<MissingBookingInfo> missingBookingsList = new List<MissingBookingInfo>(missingBookings);
                IServiceCatalogPortfolio portfolio = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();

                // Collects distinct, non-empty service IDs so that each service row is loaded only
                // once. An entry with an empty ServiceId is left out of the lookup.
                foreach (MissingBookingInfo missingBookingInfo in missingBookingsList)
                {
                    if (missingBookingInfo.ServiceId != Guid.Empty && (!servicesId.Contains(missingBookingInfo.ServiceId)))
                        servicesId.Add(missingBookingInfo.ServiceId);
                }
                Dictionary<Guid, ServiceInfoInternal> servicesInfo = GetServicesInfoDictionary(servicesId);
                List<ServiceBookingInfo> createdBookings = new List<ServiceBookingInfo>();
                List<ServiceBookingInfo> createdUninstallBookings = new List<ServiceBookingInfo>();
                foreach (MissingBookingInfo missingBookingInfo in missingBookingsList)
                {
                    ServiceInfoInternal serviceInfo;
                    // A missing service throws ArgumentException in the middle of enumeration.
                    // Earlier bookings in the array have already gone through booking.Update by
                    // then, and no notifications are raised.
                    if (servicesInfo.TryGetValue(missingBookingInfo.ServiceId, out serviceInfo))
                    {
                        // Each booking gets its own copy of the service info, because the Catalog
                        // and the price adjustment are applied to it. This keeps the shared
                        // dictionary entry unchanged for later bookings of the same service. The
                        // three flags are copied explicitly after Initialize.
                        ServiceInfoInternal internalService = new ServiceInfoInternal();
                        internalService.Initialize(serviceInfo);
                        internalService.CoverageDetectionIgnoreInstallCharge = serviceInfo.CoverageDetectionIgnoreInstallCharge;
                        internalService.CoverageDetectionIgnoreUninstallCharge = serviceInfo.CoverageDetectionIgnoreUninstallCharge;
                        internalService.IsCustomPriceStatementDefined = serviceInfo.IsCustomPriceStatementDefined;
                        if (missingBookingInfo.CatalogID != Guid.Empty)
                            internalService.Catalog = portfolio.GetCatalog(missingBookingInfo.CatalogID, false);
                        ServiceBookingInfo missingBooking = CreateMissingServiceBooking(missingBookingInfo, internalService);
                        // The booking is recorded in the notification lists only after the
                        // consumer asks for the next element. A booking yielded last is recorded
                        // when enumeration finishes.
                        yield return missingBooking;
                        (missingBookingInfo.IsUninstallation ? createdUninstallBookingsId : createdBookingsId).Add(missingBooking.FragmentID);
                        (missingBookingInfo.IsUninstallation ? createdUninstallBookings : createdBookings).Add(missingBooking);
                    }
                    else
                        throw new ArgumentException("ServiceInfo for missing booking not found");
                }
                //CR Inform consumer
                var recipientDescriptors = GetNotifyRecipientsDescriptors(createdBookings, servicesInfo, false);
                // One event is raised per recipient, with all of that recipient's bookings,
                // separately for installation and uninstallation bookings.
                var uninstallRecipientDescriptors = GetNotifyRecipientsDescriptors(createdUninstallBookings, servicesInfo, true);
                foreach (List<ObjectDescriptor> descriptorList in recipientDescriptors.Values)
                {
                    ComplianseRuleHelper.RaiseCREvent(_informConsumersCrId, descriptorList.ToArray());
                }
                foreach (List<ObjectDescriptor> descriptorList in uninstallRecipientDescriptors.Values)
                {
                    ComplianseRuleHelper.RaiseCREvent(_informUninstallConsumersCrId, descriptorList.ToArray());
                }
                //CR Inform decider
                var costCenterDescriptors = GetNotifyCostCenterDecidersDescriptors(createdBookingsId, false);
                // The deciders are read back from the database by FragmentID, so this step runs
                // after all bookings have been saved.
                var uninstallCostCenterDescriptors = GetNotifyCostCenterDecidersDescriptors(createdUninstallBookingsId, true);
                foreach (List<ObjectDescriptor> descriptorList in costCenterDescriptors.Values)
                {
                    ComplianseRuleHelper.RaiseCREvent(_informDeciderCrId, descriptorList.ToArray());
                }
                foreach (List<ObjectDescriptor> descriptorList in uninstallCostCenterDescriptors.Values)
                {
                    ComplianseRuleHelper.RaiseCREvent(_informUninstallDeciderCrId, descriptorList.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns at once: the bookings are created later, when the BizLogicProcessManager queue
        /// processes the work item.
        /// </summary>
        internal static void CreateMissingBookingsManually(MissingBookingInfo[] missingBookings)
        {
            BizLogicProcessManager.Instance.Queue.Add(new CreateMissingBookingsManuallyWorkItem(missingBookings));
        }

        /// <summary>
        /// Groups booking object descriptors by recipient ID. A booking is included only if its
        /// service is in the dictionary, its recipient is not Guid.Empty, and the service's
        /// recipient-notification flag for the given direction (install or uninstall) is set. Null
        /// inputs yield an empty dictionary.
        /// </summary>
        private static Dictionary<Guid, List<ObjectDescriptor>> GetNotifyRecipientsDescriptors(List<ServiceBookingInfo> bookingsInfoList,
            IDictionary<Guid, ServiceInfoInternal> servicesInfo, bool isUninstallation)
        {
            Dictionary<Guid, List<ObjectDescriptor>> descriptors = new Dictionary<Guid, List<ObjectDescriptor>>();
            if (bookingsInfoList != null && servicesInfo != null)
            {
                foreach (var bookingsInfo in bookingsInfoList)
                {
                    ServiceInfoInternal serviceInfo;
                    if (servicesInfo.TryGetValue(bookingsInfo.ServiceID, out serviceInfo) && bookingsInfo.Recipient != Guid.Empty &&
                        ((!isUninstallation && serviceInfo.NotifyServiceRecipients) || (isUninstallation && serviceInfo.NotifyServiceRecipientsForUninstall)))
                    {
                        ObjectDescriptor descriptor = new ObjectDescriptor(bookingsInfo.ObjectID, PortalConsts.ServiceBookingTypeID);
                        List<ObjectDescriptor> descriptorList;
                        if (descriptors.TryGetValue(bookingsInfo.Recipient, out descriptorList) == false)
                        {
                            descriptorList = new List<ObjectDescriptor>();
                            descriptors.Add(bookingsInfo.Recipient, descriptorList);
                        }
                        descriptorList.Add(descriptor);
                    }
                }
            }
            return descriptors;
        }

        /// <summary>
        /// Groups booking descriptors by the administrator of each booking's cost center. The
        /// service's notification flag is checked in the query itself. IDs go in chunks of at most
        /// 1000; for example, 2500 IDs run three queries with 1000, 1000 and 500 IDs.
        /// </summary>
        private static Dictionary<Guid, List<ObjectDescriptor>> GetNotifyCostCenterDecidersDescriptors(List<Guid> bookingsId, bool isUninstallation)
        {
            Dictionary<Guid, List<ObjectDescriptor>> descriptors = new Dictionary<Guid, List<ObjectDescriptor>>();
            if (bookingsId != null)
            {
                for (int offset = 0; offset < bookingsId.Count;)
                {
                    const int maxInSize = 1000;
                    int count = Math.Min(maxInSize, bookingsId.Count - offset);
                    List<Guid> inBookingsId = bookingsId.GetRange(offset, count);
                    // For uninstallations the flag column name gets the suffix "Uninstallation",
                    // giving NotifyCostCenterDeciderUninstallation.
                    string condition = string.Format("{0} AND Service.NotifyCostCenterDecider{1} = 1",
                        AsqlHelper.BuildInCondition("ID", inBookingsId), isUninstallation ? "Uninstallation" : string.Empty);
                    DataTable tableResult = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                       "ID, [Expression-ObjectId], CostCenter.Administrator as CostCenterDecider", condition);

                    if (tableResult != null)
                    {
                        for (int i = 0; i < tableResult.Rows.Count; i++)
                        {
                            DataRow row = tableResult.Rows[i];
                            Guid objectID = ConvertHelper.ParseGuid(row["Expression-ObjectId"], Guid.Empty);
                            Guid costCenterDecider = ConvertHelper.ParseGuid(row["CostCenterDecider"], Guid.Empty);
                            // Rows with no object ID, or with a cost center that has no
                            // administrator, parse to Guid.Empty and are skipped.
                            if (objectID != Guid.Empty && costCenterDecider != Guid.Empty)
                            {
                                ObjectDescriptor descriptor = new ObjectDescriptor(objectID, PortalConsts.ServiceBookingTypeID);
                                List<ObjectDescriptor> descriptorList;
                                if (descriptors.TryGetValue(costCenterDecider, out descriptorList) == false)
                                {
                                    descriptorList = new List<ObjectDescriptor>();
                                    descriptors.Add(costCenterDecider, descriptorList);
                                }
                                descriptorList.Add(descriptor);
                            }
                        }
                    }
                    offset += count;
                }
            }
            return descriptors;
        }

        /// <summary>
        /// Builds and saves one booking object from the request and the service's data, and returns
        /// its IDs. If either argument is null, nothing is created and an empty ServiceBookingInfo
        /// is returned.
        /// </summary>
        private static ServiceBookingInfo CreateMissingServiceBooking(MissingBookingInfo missingBookingInfo, ServiceInfoInternal serviceInfo)
        {
            var bookingInfo = new ServiceBookingInfo();
            if (missingBookingInfo != null && serviceInfo != null)
            {
                DateTime now = DateTime.UtcNow;
                var catalog = serviceInfo.Catalog;
                var portfolio = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
                SPSObject booking = ObjectRequest.CreateObject(PortalConsts.ServiceBookingTypeID);
                DataRow bookingRow = booking["SVCServiceBookingClassBase"];
                DataRow bookingCommonRow = booking["SPSCommonClassBase"];
                object costCenter = GetValueOrDBNull(missingBookingInfo.CostCenterId);
                // AccountedDate is set to the creation time only when the request is already
                // Accounted; otherwise it is DBNull.
                object accounted = missingBookingInfo.AccountingStatus == BookingAccountingStatus.Accounted ? now : (object)DBNull.Value;
                // OU and Location are taken from the recipient user's ownership info. An empty
                // Guid in either one becomes DBNull.
                var ownerShipInfo = Utility.Common.GetOwnerShipInfo(PortalConsts.UserClassBaseID, missingBookingInfo.RecipientId);

                // fill common SPS fargment values
                bookingCommonRow["State"] = 1045;
                bookingCommonRow["CostCenter"] = costCenter;
                bookingCommonRow["OU"] = GetValueOrDBNull(ownerShipInfo.OU);
                bookingCommonRow["Location"] = GetValueOrDBNull(ownerShipInfo.Location);

                // fill service booking fragment
                bookingRow["ID"] = missingBookingInfo.Id;
                // Acceptance, approval and provisioning are all marked done with timestamp now,
                // because the booking records something that already exists.
                bookingRow["AcceptanceStatus"] = 1;
                bookingRow["AcceptedDate"] = now;
                // AccountingStatus field is not nullable
                bookingRow["AccountingStatus"] = (int)missingBookingInfo.AccountingStatus;
                bookingRow["AccountedDate"] = accounted;
                bookingRow["ApprovalStatus"] = 1;
                bookingRow["ApprovalWorkflowFinished"] = 1;
                bookingRow["ApprovedDate"] = now;
                bookingRow["Comment"] = GenerateMissingBookingComment(missingBookingInfo);
                bookingRow["Consumer"] = GetValueOrDBNull(missingBookingInfo.RecipientId);
                bookingRow["CostCenter"] = costCenter;
                bookingRow["CreatedDate"] = now;
                bookingRow["OrderAmount"] = 1;
                bookingRow["ProvisionedAmount"] = 1;
                bookingRow["ProvisionedDate"] = now;
                bookingRow["ProvisioningStatus"] = 1;
                bookingRow["Service"] = GetValueOrDBNull(serviceInfo.ID);
                bookingRow["ServiceID"] = serviceInfo.ServiceID;
                bookingRow["ServiceName"] = serviceInfo.ServiceName;
                bookingRow["Target"] = GetValueOrDBNull(missingBookingInfo.TargetId);
                var catalogCurrencyCode = missingBookingInfo.CatalogCurrencyCode;
                // Falls back to the global default currency when the request has no catalog
                // currency. A catalog on the service overrides both paths below.
                if (string.IsNullOrEmpty(catalogCurrencyCode))
                    catalogCurrencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
                // The chained assignment writes the same currency code to both currency columns.
                bookingRow["AdditionalInstallationCharge__CC"] = bookingRow["PaymentAmount__CC"] = catalogCurrencyCode;
                if (missingBookingInfo.IsUninstallation)
                {
                    // An uninstallation carries no recurring payment: its amount is zero and its
                    // cycle is 0. Any charge goes to AdditionalInstallationCharge, and only if the
                    // service charges for uninstallation.
                    bookingRow["OrderType"] = 20;
                    bookingRow["PaymentAmount"] = decimal.Zero;
                    bookingRow["PaymentMethod"] = 2;
                    bookingRow["PaymentCycle"] = 0; 
                    if (catalog != null)
                    {
                        // Prices are adjusted against the booking's own catalog only, and only
                        // when a catalog was given.
                        portfolio.AdjustServicePrices(serviceInfo, new[] { catalog.Id }, null, true, false);
                        bookingRow["Catalog"] = catalog.Id;
                        bookingRow["AdditionalInstallationCharge__CC"] = bookingRow["PaymentAmount__CC"] = catalog.CurrencyCode;
                    }
                    if (serviceInfo.UninstallationChargeType == InstallationCharge.Charge)
                    {
                        // The uninstall charge is zeroed when the service's
                        // CoverageDetectionIgnoreUninstallCharge flag is set. That flag defaults
                        // to true when the column can't be parsed.
                        bookingRow["AdditionalInstallationCharge"] = serviceInfo.CoverageDetectionIgnoreUninstallCharge ? decimal.Zero : serviceInfo.AdditionalUninstallationCharge;
                    }
                    // Links the new booking to the installation booking it undoes; that booking is
                    // flagged Uninstalled further down.
                    bookingRow["InstallationBooking"] = GetValueOrDBNull(missingBookingInfo.BookingID);
                }
                else
                {
                    //two steps: (1) condition to call AdjustServicePrices, (2) call AdjustServicePrices only in "true" case,
                    //because of possibility set missingBookingInfo.PaymentAmount (in "if" statement with serviceInfo.Price)
                    if (!missingBookingInfo.CustomPrice)
                    {
                        // The prices are adjusted using all catalogs of the recipient user, not
                        // only the request's catalog. With CustomPrice set, this step is skipped
                        // and the Catalog column is left unset.
                        var catalogIds = portfolio.GetUserCatalogIDs(new[] {missingBookingInfo.RecipientId});
                        portfolio.AdjustServicePrices(serviceInfo, catalogIds, null, true, false);
                        if (catalog != null)
                        {
                            bookingRow["Catalog"] = catalog.Id;
                            bookingRow["AdditionalInstallationCharge__CC"] = bookingRow["PaymentAmount__CC"] = catalog.CurrencyCode;
                        }
                    }
                    bookingRow["OrderType"] = 10;
                    // Uses the request's amount when the service has a custom price statement or
                    // the amount is above zero. Example: with an amount of 0 and no statement, the
                    // service's Price (after adjustment) is used; with 15, the value 15 is kept.
                    bookingRow["PaymentAmount"] = serviceInfo.IsCustomPriceStatementDefined || missingBookingInfo.PaymentAmount > decimal.Zero ? missingBookingInfo.PaymentAmount : serviceInfo.Price;
                    bookingRow["PaymentMethod"] = (int)serviceInfo.PaymentMethod;
                    bookingRow["PaymentCycle"] = (int)serviceInfo.PaymentCycle;
                    bookingRow["Instance"] = GetValueOrDBNull(missingBookingInfo.InstanceId);
                    //"AdditionalInstallationCharge" field is not nullable
                    //it is assigned with default value (= 0) if condition "serviceInfo.ChargeType == InstallationCharge.Charge" is not "true"
                    if (serviceInfo.ChargeType == InstallationCharge.Charge)
                    {
                        // With the ignore flag set, the install charge is zero.
                        bookingRow["AdditionalInstallationCharge"] = serviceInfo.CoverageDetectionIgnoreInstallCharge ? decimal.Zero : serviceInfo.AdditionalInstallationCharge;
                    }
                }
                DetectMissingBookings.Log.Debug("Missing {2}installation booking is creating: Service = '{0}'; Consumer Id = {1} ", serviceInfo.ServiceName, missingBookingInfo.RecipientId, missingBookingInfo.IsUninstallation ? "un" : string.Empty);
                if (missingBookingInfo.IsUninstallation)
                {
                    // Saving the uninstall booking and flagging the original as uninstalled must
                    // succeed or fail together. A new scope is opened only when no transaction is
                    // active; otherwise the caller's transaction covers both steps.
                    if (SPSTransaction.Current == null)
                    {
                        using (var transaction = new SPSTransactionScope())
                        {
                            booking.Update();
                            SetBookingUninstalled(missingBookingInfo.BookingID, true);
                            transaction.Complete();
                        }
                    }
                    else
                    {
                        booking.Update();
                        SetBookingUninstalled(missingBookingInfo.BookingID, true);
                    }
                }
                else
                {
                    booking.Update();
                }
                // ObjectID is only known after Update. Recipient notifications use it, while
                // FragmentID is what the caller gets back.
                Guid bookingId = booking.ObjectID;
                ServiceHelper.ApplyServiceNameLocalization(bookingId);
                bookingInfo.FragmentID = missingBookingInfo.Id;
                bookingInfo.ObjectID = bookingId;
                bookingInfo.ServiceID = serviceInfo.ID;
                bookingInfo.Recipient = missingBookingInfo.RecipientId;
                bookingInfo.CostCenter = missingBookingInfo.CostCenterId;
                bookingInfo.TargetID = missingBookingInfo.TargetId;
            }
            return bookingInfo;
        }

        /// <summary>
        /// Builds the booking comment from the "MissingBookingComment" resource format, with the
        /// actor name as {0} and the current UTC time as {1}. Any comment from the request is
        /// appended after a space. A null request gives an empty string.
        /// </summary>
        private static string GenerateMissingBookingComment(MissingBookingInfo missingBookingInfo)
        {
            string comment = string.Empty;
            if (missingBookingInfo != null)
            {
                // The actor defaults to the localized "CoverageDetectionEngine" text. When an
                // interactive user with a user fragment ID is present, that user's display
                // expression value replaces it.
                string actorName = GetString("CoverageDetectionEngine");
                Guid userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                if (userId != Guid.Empty)
                {
                    string displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
                    // If the value read is not a string, the "as" cast makes actorName null.
                    actorName = ClassReader.GetValue("SPSUserClassBase", userId, displayExpression) as string;
                }
                string format = GetString("MissingBookingComment");
                comment = string.Format(format, actorName, DateTime.UtcNow);
                if (string.IsNullOrEmpty(missingBookingInfo.Comment) == false)
                {
                    comment += " ";
                    comment += missingBookingInfo.Comment;
                }
            }
            return comment;
        }

        /// <summary>
        /// Looks up a localized resource string belonging to this class.
        /// </summary>
        private static string GetString(string resourceId)
        {
            return GRM.GetString(typeof(ServiceBooking), resourceId);
        }

        /// <summary>
        /// Maps Guid.Empty to DBNull so that unset references are written as NULL rather than as an
        /// all-zero key.
        /// </summary>
        private static object GetValueOrDBNull(Guid guid)
        {
            return guid != Guid.Empty ? (object)guid : DBNull.Value;
        }

        /// <summary>
        /// Loads service rows for the given IDs in chunks of 1000, filling one shared dictionary
        /// keyed by service ID. A null list yields an empty dictionary.
        /// </summary>
        private static Dictionary<Guid, ServiceInfoInternal> GetServicesInfoDictionary(List<Guid> servicesId)
        {
            var servicesInfo = new Dictionary<Guid, ServiceInfoInternal>();
            if (servicesId != null)
            {
                for (int offset = 0; offset < servicesId.Count;)
                {
                    const int maxInSize = 1000; // "IN" could be used up to 1000 items
                    int count = Math.Min(maxInSize, servicesId.Count - offset);

                    var inServicesId = servicesId.GetRange(offset, count);
                    // Dictionary.Add throws if the same ID is returned twice, so the list must
                    // contain distinct IDs, as the caller ensures.
                    FillServicesInfoDictionary(inServicesId, servicesInfo);

                    offset += count;
                }
            }
            return servicesInfo;
        }

        /// <summary>
        /// Queries the service class for the listed IDs and adds one ServiceInfoInternal per
        /// returned row. A null list or an empty result adds nothing.
        /// </summary>
        private static void FillServicesInfoDictionary(IReadOnlyList<Guid> servicesId, IDictionary<Guid, ServiceInfoInternal> servicesInfoDictionary)
        {
            if (servicesId != null)
            {
                // ServiceName is the SSPName when it is not NULL, otherwise Name.
                const string what =
@"	ID, Amount, PaymentCycle, AdditionalInstallationCharge, AdditionalUninstallationCharge,
	InstallationCharge, UninstallationCharge,
	PaymentMethod, ArticleId, ISNULL(SSPName, Name) as ServiceName,
	CoverageDetectionIgnoreInstallCharge, CoverageDetectionIgnoreUninstallationCharge,
	NotifyServiceRecipients, NotifyCostCenterDecider,
	NotifyServiceRecipientsUninstallation, NotifyCostCenterDeciderUninstallation,
	ASQLCustomPriceStatement";
                string condition = AsqlHelper.BuildInCondition("ID", servicesId);
                DataTable tableResult = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, what, condition);

                if (tableResult != null && (tableResult.Rows != null && tableResult.Rows.Count > 0))
                {
                    var rows = tableResult.Rows;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        DataRow row = rows[i];
                        Guid id = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
                        decimal additionalRatesForBooking = ConvertHelper.ParseDecimal(row["AdditionalInstallationCharge"], decimal.Zero);
                        decimal additionalRatesForUnbooking = ConvertHelper.ParseDecimal(row["AdditionalUninstallationCharge"], decimal.Zero);
                        var chargeType = ParseEnum(row["InstallationCharge"], InstallationCharge.NoCharge);
                        var uninstallationChargeType = ParseEnum(row["UninstallationCharge"], InstallationCharge.NoCharge);
                        decimal price = ConvertHelper.ParseDecimal(row["Amount"], decimal.Zero);
                        var paymentCycle = ParseEnum(row["PaymentCycle"], PaymentCycle.None);
                        var paymentMethod = ParseEnum(row["PaymentMethod"], default(PaymentMethod));
                        string articleId = ConvertHelper.ParseString(row["ArticleId"], string.Empty);
                        string serviceName = ConvertHelper.ParseString(row["ServiceName"], string.Empty);
                        // The notification flags are true only when the column value is exactly 1.
                        // Null or unparsable values count as false.
                        bool notifyServiceRecipient = ConvertHelper.ParseInt(row["NotifyServiceRecipients"], 0) == 1;
                        bool notifyCostCenterDecider = ConvertHelper.ParseInt(row["NotifyCostCenterDecider"], 0) == 1;
                        // The ignore-charge flags default to true, so a service with no parsable
                        // value charges nothing extra for missing bookings.
                        bool coverageDetectionIgnoreInstallCharge = ConvertHelper.ParseBool(row["CoverageDetectionIgnoreInstallCharge"], true);
                        bool notifyServiceRecipientUninstallation = ConvertHelper.ParseInt(row["NotifyServiceRecipientsUninstallation"], 0) == 1;
                        bool notifyCostCenterDeciderUninstallation = ConvertHelper.ParseInt(row["NotifyCostCenterDeciderUninstallation"], 0) == 1;
                        bool coverageDetectionIgnoreUninstallCharge = ConvertHelper.ParseBool(row["CoverageDetectionIgnoreUninstallationCharge"], true);
                        // A service counts as having a custom price statement whenever the
                        // statement text is non-empty. CreateMissingServiceBooking then keeps the
                        // request's PaymentAmount.
                        bool isCustomPriceStatementDefined = !string.IsNullOrEmpty(ConvertHelper.ParseString(row["ASQLCustomPriceStatement"], string.Empty));

                        var serviceInfo = new ServiceInfoInternal
                        {
                            ID = id,
                            AdditionalInstallationCharge = additionalRatesForBooking,
                            AdditionalUninstallationCharge = additionalRatesForUnbooking,
                            PaymentMethod = paymentMethod,
                            PaymentCycle = paymentCycle,
                            Price = price,
                            ServiceID = articleId,
                            ServiceName = serviceName,

                            ChargeType = chargeType,
                            InstallationChargeType = chargeType,
                            UninstallationChargeType = uninstallationChargeType,
                            NotifyServiceRecipients = notifyServiceRecipient,
                            NotifyCostCenterDecider = notifyCostCenterDecider,
                            CoverageDetectionIgnoreInstallCharge = coverageDetectionIgnoreInstallCharge,
                            NotifyServiceRecipientsForUninstall = notifyServiceRecipientUninstallation,
                            NotifyCostCenterDeciderForUninstall = notifyCostCenterDeciderUninstallation,
                            CoverageDetectionIgnoreUninstallCharge = coverageDetectionIgnoreUninstallCharge,

                            IsCustomPriceStatementDefined = isCustomPriceStatementDefined
                        };
                        servicesInfoDictionary.Add(id, serviceInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Uninstalled column of the booking whose fragment ID matches. It opens no
        /// transaction of its own; in the shown code it always runs inside the scope or the
        /// transaction of its caller.
        /// </summary>
        private static void SetBookingUninstalled(Guid fragmentID, bool isUninstalled)
        {
            var command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,
                "Uninstalled", string.Format("{0} AS {1}", isUninstalled ? 1 : 0, "Uninstalled"), string.Format("ID = '{0}'", fragmentID));
            command.Execute();
        }

        /// <summary>
        /// Reads the value as an int, falling back to the default's numeric value when
        /// ConvertHelper cannot parse it, and casts that int to the enum. Enum.ToObject does not
        /// check that the number is a defined member, so an unknown stored number passes through as
        /// an undefined value.
        /// </summary>
        internal static T ParseEnum<T>(object value, T defaultValue) where T : Enum
        {
            int parsed = ConvertHelper.ParseInt(value, Convert.ToInt32(defaultValue));
            return (T)Enum.ToObject(typeof(T), parsed);
        }
    }
}
