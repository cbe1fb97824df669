/*
 * Creates and saves service booking records for one self-service order. A caller gets an instance
 * through GetInstance and then calls CreateBookings. PrepareDataForServiceBookingCreation loads
 * service data in one query and turns the incoming booking infos into a tree of entries, adding
 * combined-service children, additional installation, uninstallation or repair services, and
 * adjustment bookings. CreateServiceBookingObject then writes each root entry and, recursively,
 * its children, passing each saved row's ID down as the parent and adding every saved info to one
 * shared result list. Required services can be booked in a second pass, and target links between
 * bookings of the order are written last, once everything is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.Common;
using Valnonex.Engines;
using Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.Portal.Bizlayer.Components;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using DataReader = talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.ComplianceRules;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Holds the order, the catalog choices and the target-dependency map for one booking run.
    /// AllowedCatalogs is cached on first use, so SelectedCatalogId has to be set before any
    /// booking is prepared.
    /// </summary>
    public class BookingCreator
    {
        /// <summary>
        /// Stays null until AllowedCatalogs is first read and is never reset afterwards, so a later
        /// change to SelectedCatalogId has no effect on it.
        /// </summary>
        private Guid[] _allowedCatalogs;

        public IServiceCatalogPortfolio Portfolio { get; }

        public OrderInfoInternal OrderInfo { get; }

        /// <summary>
        /// When not empty, AllowedCatalogs is narrowed to this one catalog and the recipient's
        /// catalogs are not looked up.
        /// </summary>
        public Guid SelectedCatalogId { get; set; }

        /// <summary>
        /// When true, a booking that carries its own Catalog is priced and resolved against that
        /// catalog alone instead of AllowedCatalogs.
        /// </summary>
        public bool UseCatalogFromBooking { get; set; }

        /// <summary>
        /// Lazily computed and cached. For example, with SelectedCatalogId empty and recipient R,
        /// the catalogs returned by the portfolio for R are stored and reused for every later
        /// booking.
        /// </summary>
        public Guid[] AllowedCatalogs => _allowedCatalogs ??
                                         (_allowedCatalogs = SelectedCatalogId != Guid.Empty ?
                                             new[] { SelectedCatalogId } :
                                             Portfolio.GetUserCatalogIDs(new[] { OrderInfo.RecipientID }));

        /// <summary>
        /// Maps a service ID to the ID of the service whose booking should become its target. Any
        /// entries trigger the linking pass at the end of CreateBookings.
        /// </summary>
        public Dictionary<Guid, Guid> ServicesUsedAsTargetDependencies { get; set; }

        /// <summary>
        /// Private so that construction goes through GetInstance. The portfolio used for catalog
        /// lookup and price adjustment comes from the service locator.
        /// </summary>
        private BookingCreator(OrderInfoInternal orderInfo)
        {
            OrderInfo = orderInfo;

            Portfolio = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
        }

        /// <summary>
        /// Rejects a null order right away, because nearly every step reads OrderInfo.
        /// </summary>
        public static BookingCreator GetInstance(OrderInfoInternal orderInfo)
        {
            if (orderInfo == null) throw new ArgumentNullException(nameof(orderInfo));

            return new BookingCreator(orderInfo);
        }

        /// <summary>
        /// Returns every booking saved in this run, including combined children, additional
        /// services, adjustment bookings and required services. Removal entries without an
        /// installation booking are skipped and do not appear in the result.
        /// </summary>
        public SPS.Contracts.Portal.DataContracts.ServiceBookingInfo[] CreateBookings(ICollection<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> bookingInfos, bool createRequired = false)
        {
            var serviceBookings = new List<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo>();

            CreateBookingsInternal(bookingInfos, serviceBookings);

            // Required services are only added on request, and only for New and Request orders.
            // They are saved after the requested bookings so their IDs can be looked up.
            if (createRequired && (OrderInfo.Type == SelfServiceOrderType.New || OrderInfo.Type == SelfServiceOrderType.Request))
            {
                CreateBookingsForRequiredServices(serviceBookings);
            }

            // Linking runs last because it reloads the order's saved bookings from the store by
            // the order ID.
            if (ServicesUsedAsTargetDependencies is { Count: > 0 })
            {
                UpdateTargetBookingsForUsedAsTargetServices();
            }

            return serviceBookings.ToArray();
        }

        /// <summary>
        /// For each booking of the order that has no target and whose service appears in
        /// ServicesUsedAsTargetDependencies, finds a booking of the mapped service and writes its
        /// ID into TargetBookingId. For example, if A maps to B and the order holds two A bookings
        /// and two B bookings, the first A gets the first B. The second A skips that B booking
        /// because the pair is recorded, and gets the second B. If AllowIdenticalInstances is set,
        /// both A bookings can point to the same B booking.
        /// </summary>
        private void UpdateTargetBookingsForUsedAsTargetServices()
        {
            // Pairs of target booking ID and source service ID already linked, used to spread
            // bookings of one service across different target bookings.
            var updatedBooking = new List<Tuple<Guid, Guid>>();

            // Keyed by booking fragment ID. The first visit of a fragment wins.
            var bookingToServiceRelation = new Dictionary<Guid, BookingRelationData>();
            var servicesUsedAsTargetDependencies = ServicesUsedAsTargetDependencies;

            // Only bookings of this order are loaded, and hidden ones are left out.
            // Hierarchy.Visit below still walks any ChildServices returned.
            var bookings = BookingsRequest.GetBookings(new BookingsRequestInfo
            {
                WhereExpression = $"Order.ID = '{OrderInfo.FragmentID}'",
                LoadChildren = false,
                IncludeHidded = false
            });

            Hierarchy.Visit(bookings.Bookings, b => b.ChildServices,
                b =>
                {
                    // Bookings without a service cannot take part in the mapping, and fragments
                    // reached twice through the hierarchy are added once.
                    if (b.ServiceID != Guid.Empty && !bookingToServiceRelation.ContainsKey(b.FragmentID))
                    {
                        bookingToServiceRelation.Add(b.FragmentID, BookingRelationData.FromServiceBookingInfo(b));
                    }
                });

            foreach (var fragmentId in bookingToServiceRelation.Keys)
            {
                var bookingData = bookingToServiceRelation[fragmentId];

                Guid targetServiceId;
                // Bookings that already have a target are left alone.
                if (bookingData.TargetID == Guid.Empty &&
                    servicesUsedAsTargetDependencies.TryGetValue(bookingData.ServiceID, out targetServiceId))
                {
                    foreach (var targetBookingID in bookingToServiceRelation.Keys)
                    {
                        var targetBookingData = bookingToServiceRelation[targetBookingID];

                        // A candidate must book the mapped target service and must not already be
                        // linked to this source service, unless identical instances are allowed.
                        if (targetBookingData.ServiceID == targetServiceId &&
                            (bookingData.AllowIdenticalInstances || updatedBooking.Find(t => t.Item1 == targetBookingID && t.Item2 == bookingData.ServiceID) == null))
                        {
                            var updateQuery = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,
                                "TargetBookingId",
                                $"'{targetBookingData.FragmentID}' as TargetBookingId",
                                $"ID = '{fragmentId}'");

                            // Each link is written straight to the store by its own update
                            // command.
                            updateQuery.Execute();

                            updatedBooking.Add(Tuple.Create(targetBookingData.FragmentID, bookingData.ServiceID));

                            // One target per booking: the search stops at the first match.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Roots are saved with an empty parent ID. Children are saved inside
        /// CreateServiceBookingObject, and all saved infos go into serviceBookings.
        /// </summary>
        private void CreateBookingsInternal(ICollection<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> bookingInfos, List<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> serviceBookings)
        {
            var bookingEntries = PrepareDataForServiceBookingCreation(bookingInfos);

            foreach (CreateServiceBookingEntry bookingEntry in bookingEntries)
            {
                CreateServiceBookingObject(bookingEntry, Guid.Empty, serviceBookings);
            }
        }

        /// <summary>
        /// Walks the booking tree depth-first and collects each booking's service ID and, when set,
        /// its adjustment booking's service ID. Duplicates are kept, and a null collection ends
        /// that branch.
        /// </summary>
        private static void CollectServicesIds(IEnumerable<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> bookingInfos, List<Guid> serviceIds)
        {
            if (bookingInfos == null)
                return;

            foreach (SPS.Contracts.Portal.DataContracts.ServiceBookingInfo bookingInfo in bookingInfos)
            {
                if (bookingInfo.AdjustmentBooking != null && bookingInfo.AdjustmentBooking.ServiceID != Guid.Empty)
                {
                    serviceIds.Add(bookingInfo.AdjustmentBooking.ServiceID);
                }

                serviceIds.Add(bookingInfo.ServiceID);

                CollectServicesIds(bookingInfo.ChildServices, serviceIds);
            }
        }

        /// <summary>
        /// Returns only the root entries. The other entries hang below them in Children.
        /// </summary>
        private IEnumerable<CreateServiceBookingEntry> PrepareDataForServiceBookingCreation(ICollection<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> bookingInfos)
        {
            var bookingEntries = new List<CreateServiceBookingEntry>();

            // No input means no query and an empty result.
            if (bookingInfos == null || bookingInfos.Count == 0)
                return bookingEntries;

            var serviceIds = new List<Guid>();

            CollectServicesIds(bookingInfos, serviceIds);

            string additionServiceField = null;
            string chargeFieldName = null;

            // Only New, Remove and Repair orders have an additional-service field. For any other
            // type both names stay null, and no additional services are queried or attached.
            switch (OrderInfo.Type)
            {
                case SelfServiceOrderType.New:
                    additionServiceField = "AdditionalInstallationService";
                    chargeFieldName = "InstallationCharge";

                    break;

                case SelfServiceOrderType.Remove:
                    additionServiceField = "AdditionalUninstallationService";
                    chargeFieldName = "UninstallationCharge";

                    break;

                case SelfServiceOrderType.Repair:
                    additionServiceField = "AdditionalRepairService";
                    chargeFieldName = "RepairCharge";

                    break;
            }

            // The interpolated string turns {{0}} into {0}, so string.Format later fills both
            // placeholders with the same ID IN condition. For a New order the query returns the
            // requested services plus any service that a requested service, charged ByService,
            // names as its AdditionalInstallationService.
            var whereExpressionTemplate = "{0}";

            if (additionServiceField != null)
            {
                whereExpressionTemplate +=
                    $" OR EXISTS(SUBQUERY(SPSArticleClassBase AS S, S.ID, S.{chargeFieldName} = {(int)InstallationCharge.ByService} AND S.{additionServiceField} = base.ID AND S.{{0}}))";
            }

            var servicesInfo = ServiceHelper.GetServiceInfos(
                string.Format(whereExpressionTemplate,
                    AsqlHelper.BuildInCondition("ID", serviceIds)));

            // If none of the requested services exist, nothing is booked.
            if (servicesInfo.Length == 0)
            {
                return bookingEntries;
            }

            // Adjustment bookings are only attached for Request orders.
            var adjustUninstallation = OrderInfo.Type == SelfServiceOrderType.Request;

            // Holds roots and, through ApplyCombinedServiceAdjustments, every combined child entry
            // too, so that the second loop also attaches additional and adjustment services to
            // nested entries.
            var parentEntryList = new List<CreateServiceBookingEntry>();

            foreach (var bookingInfo in bookingInfos)
            {
                // Only top-level infos are matched here. An info whose service was not loaded is
                // skipped without an error.
                var serviceInfo = servicesInfo.FirstOrDefault(si => bookingInfo.ServiceID == si.ID);

                if (serviceInfo == null)
                {
                    continue;
                }

                // Catalogs are chosen per booking because UseCatalogFromBooking can give each
                // booking its own catalog.
                Guid[] allowedCatalogs = GetAllowedCatalogsForBooking(bookingInfo);

                var csvSelectorFactory = new CombinedServiceBuilder(allowedCatalogs);

                // None means a plain service with no combined-service children to resolve.
                var serviceType = CombinedServiceBuilder.GetCombinedServiceTypeFromTypeId(serviceInfo.TypeID);

                // Writes the loaded service back into the caller's info object, which
                // CreateServiceBookingObject later reads through info.Service.
                bookingInfo.Service = serviceInfo;

                var bookingEntry = new CreateServiceBookingEntry
                {
                    BookingInfo = bookingInfo,
                    Service = serviceInfo
                };

                bookingEntries.Add(bookingEntry);
                parentEntryList.Add(bookingEntry);

                if (serviceType != CombinedServiceType.None)
                {
                    var combinedServiceInfo = csvSelectorFactory.GetCombinedServiceInfoById(serviceInfo.ID, serviceType);

                    ApplyCombinedServiceAdjustments(bookingEntry, combinedServiceInfo, parentEntryList);
                }

                // Prices are adjusted on the shared service info object, which the saved booking
                // reads later.
                Portfolio.AdjustServicePrices(serviceInfo, allowedCatalogs, null, false);
            }

            foreach (var bookingEntry in parentEntryList)
            {
                var additionalServiceId = Guid.Empty;
                // Multiplier applied to the parent's order amount for the additional booking.
                var amount = 0;

                switch (OrderInfo.Type)
                {
                    case SelfServiceOrderType.New:
                        if (bookingEntry.Service.ChargeType == InstallationCharge.ByService)
                        {
                            additionalServiceId = bookingEntry.Service.AdditionalInstallationService;
                            amount = bookingEntry.Service.AmountInstallation;
                        }

                        break;
                    case SelfServiceOrderType.Remove:
                        if (bookingEntry.Service.UninstallationChargeType == InstallationCharge.ByService)
                        {
                            additionalServiceId = bookingEntry.Service.AdditionalUninstallationService;
                            amount = bookingEntry.Service.AmountUnInstallation;
                        }
                        break;
                    case SelfServiceOrderType.Repair:
                        if (bookingEntry.Service.RepairChargeType == InstallationCharge.ByService)
                        {
                            additionalServiceId = bookingEntry.Service.AdditionalRepairService;
                            amount = bookingEntry.Service.AmountRepair;
                        }

                        break;
                }

                // The additional service is attached only if the combined query above also loaded
                // it.
                if (additionalServiceId != Guid.Empty)
                {
                    var additionalServiceInfo = servicesInfo.FirstOrDefault(s => s.ID == additionalServiceId);

                    if (additionalServiceInfo != null)
                    {
                        // The order amount is the parent amount times the configured amount. For
                        // example, 3 ordered with AmountInstallation 2 gives 6. The target and
                        // custom form come from the parent's installation-service fields.
                        var additionalBookingEntry = new CreateServiceBookingEntry
                        {
                            BookingInfo = new SPS.Contracts.Portal.DataContracts.ServiceBookingInfo
                            {
                                Comment = bookingEntry.BookingInfo.Comment,
                                TargetID = bookingEntry.BookingInfo.InstallationServiceTargetID,
                                CustomFormID = bookingEntry.BookingInfo.InstallationServiceCustomFormID,
                                OrderAmount = bookingEntry.BookingInfo.OrderAmount * amount,
                                ServiceID = additionalServiceId,
                                Service = additionalServiceInfo
                            },
                            Type = BookingEntryType.AdditionalService,
                            Service = additionalServiceInfo
                        };

                        // The additional service is priced in the parent service's catalog, or
                        // with no catalogs when the parent has none.
                        Portfolio.AdjustServicePrices(additionalServiceInfo,
                            bookingEntry.Service.Catalog != null ? new[] { bookingEntry.Service.Catalog.Id } :
                            Array.Empty<Guid>(),
                            null, false);

                        bookingEntry.Children.Add(additionalBookingEntry);
                    }
                }

                // The adjustment booking info comes from the caller's input and is reused as it
                // is, with only its Service filled in.
                if(adjustUninstallation && bookingEntry.BookingInfo.AdjustmentBooking != null)
                {
                    var adjustmentServiceInfo = servicesInfo.FirstOrDefault(s => s.ID == bookingEntry.BookingInfo.AdjustmentBooking.ServiceID);
                    if (adjustmentServiceInfo != null)
                    {
                        var adjustmentBookingInfo = bookingEntry.BookingInfo.AdjustmentBooking;
                        adjustmentBookingInfo.Service = adjustmentServiceInfo;

                        var adjustmentBookingEntry = new CreateServiceBookingEntry
                        {
                            BookingInfo = adjustmentBookingInfo,
                            Type = BookingEntryType.AdjustedBooking,
                            Service = adjustmentServiceInfo
                        };

                        bookingEntry.Children.Add(adjustmentBookingEntry);
                    }
                }
            }

            return bookingEntries;
        }

        /// <summary>
        /// Picks the booking's own catalog when UseCatalogFromBooking allows it, otherwise
        /// AllowedCatalogs. An empty result is only logged at debug level, and the caller carries
        /// on with it.
        /// </summary>
        private Guid[] GetAllowedCatalogsForBooking(SPS.Contracts.Portal.DataContracts.ServiceBookingInfo bookingInfo)
        {
            var allowedCatalogs = UseCatalogFromBooking && bookingInfo.Catalog != null
                ? new[] { bookingInfo.Catalog.Id }
                : AllowedCatalogs;

            if (allowedCatalogs != null && allowedCatalogs.Length == 0 && OrderInfo != null)
            {
                LogHelper.WriteFormat(LogType.DEBUG,
                    "Allowed Catalogs are empty. Order Type: {0}. Order recipient: '{1}'. Order requestor: '{2}'. Service Id: '{3}'",
                    OrderInfo.Type, OrderInfo.RecipientID, OrderInfo.RequestorID, bookingInfo.ServiceID);
            }

            return allowedCatalogs;
        }

        /// <summary>
        /// Matches each child booking of the entry against the combined service's child elements,
        /// builds a child entry, and recurses into it. Each child is added both to the parent's
        /// Children and to the flat allEntries list. For New orders with no hidden child booked
        /// explicitly, it also adds the set's hidden elements automatically.
        /// </summary>
        private void ApplyCombinedServiceAdjustments(CreateServiceBookingEntry bookingEntry,
            CombinedServiceInfo combinedServiceInfo,
            ICollection<CreateServiceBookingEntry> allEntries,
            bool addOnlyMandatory = false)
        {
            // A null combined info still lets existing child bookings be processed through their
            // own Service.
            List<CombinedServiceInfo> combinedServices = combinedServiceInfo != null ? combinedServiceInfo.ChildElements : new List<CombinedServiceInfo>();

            if (bookingEntry.BookingInfo.ChildServices != null && combinedServices != null)
            {
                var hasHiddenCsvBooking = false;

                foreach (SPS.Contracts.Portal.DataContracts.ServiceBookingInfo childBooking in bookingEntry.BookingInfo.ChildServices)
                {
                    // When the child names a service element, both service and group must match.
                    // For example, a service that appears in two groups resolves to the element of
                    // the named group only.
                    CombinedServiceInfo csvInfo = childBooking.ServiceElementID.Equals(Guid.Empty) ? combinedServices.FirstOrDefault(s => s.ID == childBooking.ServiceID)
                        : combinedServices.FirstOrDefault(s => s.ID == childBooking.ServiceID && s.ServiceGroupId == childBooking.ServiceElementID);

                    var csvService = csvInfo ?? childBooking.Service;

                    // A matching element marked Hidden makes the child a hidden booking, which is
                    // free of charge and needs no target or form.
                    var csvAlreadyAdded = csvInfo != null && csvInfo.Hidden;

                    if (csvService != null)
                    {
                        childBooking.Service = csvService;

                        var childEntry = new CreateServiceBookingEntry
                        {
                            Service = csvService,
                            BookingInfo = childBooking
                        };

                        if (csvAlreadyAdded)
                        {
                            childEntry.Type = BookingEntryType.Hidden;
                            hasHiddenCsvBooking = true;
                        }

                        // csvInfo may be null here, and then only the child's own ChildServices
                        // fall back to their Service.
                        ApplyCombinedServiceAdjustments(childEntry, csvInfo, allEntries);

                        bookingEntry.Children.Add(childEntry);
                        allEntries.Add(childEntry);
                    }
                }

                // Automatic elements are only added when the caller did not already book a hidden
                // one. Mandatory and preselected elements are included only on the recursive call,
                // where addOnlyMandatory is true.
                if (!hasHiddenCsvBooking && (OrderInfo.Type == SelfServiceOrderType.New))
                {
                    // add csv which are marked or hidden, but needs to be installed on client

                    List<CombinedServiceInfo> mandatoryOrHiddenServices =
                        combinedServices.FindAll(s => s.Hidden || (addOnlyMandatory && (s.IsMandatory || s.IsPreselected))).ToList();

                    foreach (CombinedServiceInfo combinedService in mandatoryOrHiddenServices)
                    {
                        // Each automatic element is booked once and shares the parent's comment
                        // and target.
                        var childEntry = new CreateServiceBookingEntry
                        {
                            Service = combinedService,
                            Type = combinedService.Hidden ? BookingEntryType.Hidden : BookingEntryType.Oridinary,
                            BookingInfo = new SPS.Contracts.Portal.DataContracts.ServiceBookingInfo
                            {
                                Comment = bookingEntry.BookingInfo.Comment,
                                OrderAmount = 1,
                                ServiceID = combinedService.ID,
                                TargetID = bookingEntry.BookingInfo.TargetID,
                                Service = combinedService
                            }
                        };

                        // apply according to required state etc
                        ApplyCombinedServiceAdjustments(childEntry, combinedService, allEntries, true);

                        bookingEntry.Children.Add(childEntry);
                        allEntries.Add(childEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Saves one booking row for the entry and then, recursively, its children with this row's
        /// ID as their parent. It returns null without saving, or adding to the results, for a
        /// Remove order entry that is neither an additional service nor linked to an installation
        /// booking.
        /// </summary>
        private SPSObject CreateServiceBookingObject(CreateServiceBookingEntry bookingEntry,
            Guid parentBookingId,
            List<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> serviceBookings)
        {
            SPSObject serviceBooking = ObjectRequest.CreateObject(PortalConsts.ServiceBookingTypeID);
            SPS.Contracts.Portal.DataContracts.ServiceBookingInfo info = bookingEntry.BookingInfo;
            DataRow sbRow = serviceBooking["SVCServiceBookingClassBase"];

            var isOrdered = OrderInfo.Type == SelfServiceOrderType.Request;
            var isRemove = OrderInfo.Type == SelfServiceOrderType.Remove;
            var isRepair = OrderInfo.Type == SelfServiceOrderType.Repair;
            var isAdditionalService = bookingEntry.Type == BookingEntryType.AdditionalService;
            var isHiddenBooking = bookingEntry.Type == BookingEntryType.Hidden;

            // A removal has to point to an existing installation booking. Otherwise the entry and
            // all its children are dropped.
            if (!isAdditionalService && isRemove && (info.InstallationBooking == null || info.InstallationBooking.FragmentID == Guid.Empty))
            {
                return null;
            }

            var defaultCurrency = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
            // The catalog's currency wins, and the global default currency is used when the
            // catalog has none.
            var currencyCode = !string.IsNullOrEmpty(bookingEntry.Service.Catalog?.CurrencyCode) ?
                bookingEntry.Service.Catalog.CurrencyCode
                : defaultCurrency;

            // The info gets its IDs and enters the results before any children are created, so the
            // parent lookup by FragmentID further down can find it.
            var objId = serviceBooking.ObjectID;
            info.ObjectID = objId;
            info.FragmentID = (Guid)sbRow["ID"];
            serviceBookings.Add(info);

            // A non-zero OrderType on the booking overrides the order's type. This lets one order
            // mix, for example, New and Remove bookings.
            var bookingOrderType = info.OrderType != 0
                ? (SelfServiceOrderType)info.OrderType : OrderInfo.Type;

            sbRow["OrderType"] = (int) bookingOrderType;

            if (OrderInfo.FragmentID != Guid.Empty)
            {
                sbRow["Order"] = OrderInfo.FragmentID;
            }

            // Consumer precedence: the installation booking's recipient, then the booking's own
            // recipient, then the order's recipient.
            if (info.InstallationBookingRecipient == Guid.Empty)
            {
                if (OrderInfo.RecipientID != Guid.Empty)
                {
                    sbRow["Consumer"] = info.Recipient != Guid.Empty ? info.Recipient : OrderInfo.RecipientID;
                }
            }
            else
            {
                sbRow["Consumer"] = info.InstallationBookingRecipient;
            }

            // The booking's own cost center wins over the order's ICA cost center.
            var icaCostCenterId = info.CostCenter != Guid.Empty ? info.CostCenter : OrderInfo.ICACostCenterID;

            if (icaCostCenterId != Guid.Empty)
            {
                sbRow["CostCenter"] = icaCostCenterId;
            }

            sbRow["CreatedDate"] = DateTime.UtcNow;
            sbRow["Service"] = info.ServiceID;
            sbRow["Comment"] = info.Comment;
            // Negative amounts are clamped, so -2 is stored as 0.
            sbRow["OrderAmount"] = Math.Max(0,info.OrderAmount);
            sbRow["AdditionalInstallationService"] = isAdditionalService;
            sbRow["ApprovalStatus"] = (int) info.ApprovalStatus;

            if (info.ServiceElementID != Guid.Empty)
            {
                sbRow["ServiceElement"] = info.ServiceElementID;
            }

            // Pending approval gets one state code and every other approval status gets the other.
            serviceBooking["SPSCommonClassBase"]["State"] = info.ApprovalStatus == BookingApprovalStatus.PendingApproval ?
                1040 :
                1042;

            if (info.InstanceID != Guid.Empty)
            {
                sbRow["Instance"] = info.InstanceID;
            }

            if (info.InstallationBooking != null)
            {
                sbRow["InstallationBooking"] = info.InstallationBooking.FragmentID;
            }

            // An adjustment booking is only created for Request orders, and only when preparation
            // attached an AdjustedBooking child.
            var adjustmentEntry = isOrdered && info.AdjustmentBooking != null
                ? bookingEntry.Children.FirstOrDefault(be => be.Type == BookingEntryType.AdjustedBooking)
                : null;

            if(adjustmentEntry != null)
            {

                // The adjustment booking is placed under the parent's adjustment booking, when the
                // parent has one.
                var parentAdjustmentBookingId =
                    info.Parent?.AdjustmentBooking != null ? info.Parent.AdjustmentBooking.FragmentID : Guid.Empty;

                SPSObject adjustmentBooking = CreateServiceBookingObject(adjustmentEntry,
                    parentAdjustmentBookingId, serviceBookings);

                // This dereferences the returned object; an AdjustedBooking child entry is only
                // added when the adjustment service was found in servicesInfo, and without one
                // no adjustment booking is created.
                Guid adjustmentID = (Guid)adjustmentBooking["SVCServiceBookingClassBase"]["ID"];
                // Links this booking to its adjustment booking and updates the info so a child can
                // find it as parent adjustment.
                sbRow["AdjustmentBooking"] = adjustmentID;
                info.AdjustmentBooking.FragmentID = adjustmentID;
            }

            if (parentBookingId != Guid.Empty)
            {
                sbRow["ParentBooking"] = parentBookingId;
            }

            var orgUnitId = OrderInfo.OrgUnitID;

            if (orgUnitId != Guid.Empty)
            {
                serviceBooking["SPSCommonClassBase"]["OU"] = orgUnitId;
            }

            // Request, Remove and Repair orders book against the ICA cost center; New orders use
            // the order's own cost center.
            var costCenterId = isOrdered || isRemove || isRepair ? icaCostCenterId : OrderInfo.CostCenterID;

            if (costCenterId != Guid.Empty)
            {
                serviceBooking["SPSCommonClassBase"]["CostCenter"] = costCenterId;
            }

            var locationId = OrderInfo.LocationID;

            if (locationId != Guid.Empty)
            {
                serviceBooking["SPSCommonClassBase"]["Location"] = locationId;
            }

            sbRow["ServiceID"] = bookingEntry.Service.ServiceID;
            sbRow["ServiceName"] = !String.IsNullOrEmpty(bookingEntry.Service.ServicePortalName) ?
                bookingEntry.Service.ServicePortalName : bookingEntry.Service.ServiceName;

            if (bookingEntry.Service.Catalog != null)
            {
                sbRow["Catalog"] = bookingEntry.Service.Catalog.Id;
            }

            // Starts true only for Request orders. A New or Remove booking type then turns it off
            // when the service ignores that charge for adjustment bookings.
            var adjustmentBookings = isOrdered;

            switch (bookingOrderType)
            {
                case SelfServiceOrderType.New:
                    adjustmentBookings = adjustmentBookings && !bookingEntry.Service.AdjustmentBookingIgnoreInstallCharge;
                    break;

                case SelfServiceOrderType.Remove:
                    adjustmentBookings = adjustmentBookings && !bookingEntry.Service.AdjustmentBookingIgnoreUninstallCharge;
                    break;
            }

            var isOrderedNew = bookingOrderType == SelfServiceOrderType.New;

            // New bookings, additional services and charged adjustment bookings are priced from
            // the service. Hidden bookings are always free. PerUse stores amount 0 and no cycle,
            // and None stores no cycle.
            if ((isOrderedNew || isAdditionalService || adjustmentBookings) && !isHiddenBooking)
            {
                PaymentMethod paymentMethod = bookingEntry.Service.PaymentMethod;
                sbRow["PaymentMethod"] = paymentMethod;
                sbRow["PaymentCycle"] = paymentMethod == PaymentMethod.PerUse || paymentMethod == PaymentMethod.None ? PaymentCycle.None :
                    bookingEntry.Service.PaymentCycle;
                sbRow["PaymentAmount"] = paymentMethod == PaymentMethod.PerUse ? decimal.Zero :
                    bookingEntry.Service.Price;
            }
            else
            {
                InitBookingPriceAsFreeOfCharge(sbRow);
            }

            if (currencyCode != null)
            {
                sbRow["PaymentAmount__CC"] = currencyCode;
            }

            // Child bookings may override the price set above according to the parent's data and
            // their own price type.
            if (parentBookingId != Guid.Empty)
            {
                SPS.Contracts.Portal.DataContracts.ServiceBookingInfo parentBooking = serviceBookings.Find(b => b.FragmentID == parentBookingId);

                if (!isAdditionalService)
                {
                    if (parentBooking != null && info.Service != null)
                    {
                        var priceType = info.Service.PriceType;
                        // The price type is stored only when it is a defined enum value.
                        if (Enum.IsDefined(typeof(ServicePriceType), priceType))
                        {
                            sbRow["PriceType"] = (int)priceType;
                        }

                        // handle price type of service
                        switch (info.Service.PriceType)
                        {
                            case ServicePriceType.Surcharge:
                                sbRow["Surcharge"] = info.Service.ChargeInSet;

                                break;

                            // A Charge child takes the parent's payment method and cycle but its
                            // own set charge. A PerUse parent becomes None with no cycle.
                            case ServicePriceType.Charge:
                                if (isOrderedNew)
                                {
                                    PaymentMethod pm = parentBooking.Service.PaymentMethod;
                                    PaymentCycle pc = parentBooking.Service.PaymentCycle;

                                    if (pm == PaymentMethod.PerUse)
                                    {
                                        pm = PaymentMethod.None;
                                        pc = PaymentCycle.None;
                                    }

                                    sbRow["PaymentMethod"] = (int)pm;
                                    sbRow["PaymentCycle"] = (int)pc;
                                    sbRow["PaymentAmount"] = info.Service.ChargeInSet;
                                }

                                break;

                            case ServicePriceType.Included:
                                if (isOrderedNew)
                                {
                                    InitBookingPriceAsFreeOfCharge(sbRow);
                                }
                                break;
                        }
                    }
                }
                else if (parentBooking.Service.PriceType == ServicePriceType.Included)
                {
                    if (isOrderedNew)
                    {
                        InitBookingPriceAsFreeOfCharge(sbRow);
                    }
                }
            }

            // Targets apply to services that declare a target type, except hidden and additional
            // bookings. A New booking in an order other than Request, with no target and no
            // TargetServiceId, fails unless the service set defines targets individually or by
            // dependency.
            if (bookingEntry.Service.TargetType != ServiceTargetType.None && !isHiddenBooking && !isAdditionalService)
            {
                if (info.TargetID != Guid.Empty)
                {
                    sbRow["Target"] = info.TargetID;
                }
                else if (isOrderedNew && !isOrdered && info.TargetServiceId == Guid.Empty)
                {
                    if (!DefiningTargetIsPostponed(parentBookingId, info.ServiceID))
                    {
                        throw new InvalidOperationException("The Service Booking for service \"" + bookingEntry.Service.ServiceName + "\" requires a target.");
                    }
                }
            }
            else if (info.TargetID != Guid.Empty && (isOrdered || !isOrderedNew))
            {
                sbRow["Target"] = info.TargetID;
            }

            if (bookingEntry.Service.CustomFormTypeID != Guid.Empty && !isHiddenBooking && !isAdditionalService)
            {
                if (info.CustomFormID != Guid.Empty)
                {
                    // The schema decides whether the form is a simple CI, which selects the column
                    // that stores the form ID.
                    if (SPSDataEngineSchemaReader.ObjectTypes[bookingEntry.Service.CustomFormTypeID].IsSimpleCi)
                    {
                        sbRow["SimpleServiceForm"] = info.CustomFormID;
                    }
                    else
                    {
                        sbRow["ServiceForm"] = info.CustomFormID;
                    }
                }
                else if (isOrderedNew && !isOrdered && !bookingEntry.Service.SSPFormIsOptional)
                {
                    throw new InvalidOperationException("The Service Booking for service \"" + bookingEntry.Service.ServiceName + "\" requires a Custom Form.");
                }
            }

            // Remove and Repair have their own charge types, and every other booking type uses the
            // installation charge type.
            var chargeType = bookingOrderType switch
            {
                SelfServiceOrderType.Remove => bookingEntry.Service.UninstallationChargeType,
                SelfServiceOrderType.Repair => bookingEntry.Service.RepairChargeType,
                _ => bookingEntry.Service.ChargeType
            };

            sbRow["ChargeType"] = (int) chargeType;

            if (!isAdditionalService && !isHiddenBooking && chargeType == InstallationCharge.ByFixedValue)
            {
                decimal orderAmount = 0;

                // A fixed charge applies to roots and to Standard or Surcharge children.
                // Request-type bookings match no case and keep 0.
                if (parentBookingId == Guid.Empty || info.Service.PriceType == ServicePriceType.Standard || info.Service.PriceType == ServicePriceType.Surcharge)
                {
                    orderAmount = bookingOrderType switch
                    {
                        SelfServiceOrderType.New => bookingEntry.Service.AdditionalInstallationCharge,
                        SelfServiceOrderType.Remove => bookingEntry.Service.AdditionalUninstallationCharge,
                        SelfServiceOrderType.Repair => bookingEntry.Service.AdditionalRepairCharge,
                        _ => orderAmount
                    };
                }
                sbRow["AdditionalInstallationCharge"] = orderAmount;

                if (isOrdered && (bookingOrderType == SelfServiceOrderType.New
                                  || bookingOrderType == SelfServiceOrderType.Remove) && orderAmount > 0)
                {
                    // The ignore flag is re-read from the stored service. An unreadable value
                    // counts as true, which zeroes the charge.
                    var ignoreCharge = Valnonex.Common.ConvertHelper.ParseBool(DataReader.ClassReader.GetValue(
                        PortalConsts.ServiceClassBaseID,
                        bookingEntry.Service.ID,
                        bookingOrderType == SelfServiceOrderType.New ? "AdjustmentBookingIgnoreInstallCharge" :
                            "AdjustmentBookingIgnoreUnInstallCharge"), true);
                    if (ignoreCharge)
                    {
                        sbRow["AdditionalInstallationCharge"] = 0;
                    }
                }
            }

            if (currencyCode != null)
            {
                sbRow["AdditionalInstallationCharge__CC"] = currencyCode;
            }

            // Saved before the children are created, so their ParentBooking points to a stored
            // row.
            serviceBooking.Update();

            ServiceHelper.ApplyServiceNameLocalization(objId);

            // IDs are assigned again after the save, in case Update changed them.
            info.ObjectID = objId;
            info.FragmentID = (Guid)sbRow["ID"];

            // Adjustment children were already saved above. Only children whose service State
            // equals the tested code are saved, and the rest are dropped without notice.
            foreach (CreateServiceBookingEntry childEntry in bookingEntry.Children.Where(be => be.Type != BookingEntryType.AdjustedBooking
                                                                                               && be.Service.State == 1012))
            {
                CreateServiceBookingObject(childEntry, (Guid)sbRow["ID"], serviceBookings);
            }

            return serviceBooking;
        }

        /// <summary>
        /// Stores a zero amount with PerUse and no cycle, which is the free-of-charge form used
        /// throughout. A null row is ignored.
        /// </summary>
        private static void InitBookingPriceAsFreeOfCharge(DataRow bookingRow)
        {
            if (bookingRow != null)
            {
                bookingRow["PaymentAmount"] = 0;
                bookingRow["PaymentMethod"] = PaymentMethod.PerUse;
                bookingRow["PaymentCycle"] = PaymentCycle.None;
            }
        }

        /// <summary>
        /// Loads the parent booking and, through a subquery, how the set containing this service
        /// sources its target. It returns true only for Individual or Dependency. No row, or an
        /// empty value, which counts as Parent, gives false.
        /// </summary>
        private static bool DefiningTargetIsPostponed(Guid combinedBookingId, Guid serviceFragmentId)
        {
            var selectExpression = "\tTarget, Service,\r\n" +
                                   "\tSUBQUERY(\r\n" +
                                   "\t\t\tSPSArticleGroupClassArticle As A,\r\n" +
                                   "\t\t\tA.TargetSourceType,\r\n" +
                                   $"\t\t\tA.T(SPSArticleClassBase).ID = base.Service AND A.Article = '{serviceFragmentId}'\r\n" +
                                   "\t\t) As TargetSourceType";

            DataTable bookingTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                selectExpression,
                $"ID = '{combinedBookingId}'");

            if (bookingTable.Rows.Count == 0)
            {
                return false;
            }

            var targetSourceType = (ServiceSetTargetSourceType)Valnonex.Common.ConvertHelper.ParseInt(
                bookingTable.Rows[0]["TargetSourceType"], (int)ServiceSetTargetSourceType.Parent);

            return targetSourceType == ServiceSetTargetSourceType.Individual ||
                   targetSourceType == ServiceSetTargetSourceType.Dependency;
        }

        /// <summary>
        /// Looks up required services for the distinct services booked so far for the order's
        /// recipient, and books each with amount 1. The bookings go through the same preparation
        /// and saving path and are appended to the same result list. Services required by these new
        /// bookings are not looked up again.
        /// </summary>
        private void CreateBookingsForRequiredServices(List<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo> serviceBookings)
        {
            Guid recipientId = OrderInfo.RecipientID;

            var serviceByRequiredServicesInfo = ServiceHelper.GetRequiredServices(serviceBookings.Select(sb => sb.ServiceID).Distinct().ToArray(), new[] { recipientId }, null, true, true, false);

            var requiredServicesBookingInfo = new List<SPS.Contracts.Portal.DataContracts.ServiceBookingInfo>();

            foreach (var info in serviceByRequiredServicesInfo.Where(i => i.Value.RequiredServices != null))
            {
                // The first booking of the requiring service supplies the target and comment for
                // all its required services.
                SPS.Contracts.Portal.DataContracts.ServiceBookingInfo rsBookingInfo = serviceBookings.First(sb => sb.ServiceID == info.Key);

                requiredServicesBookingInfo.AddRange(info.Value.RequiredServices.Select(item => new SPS.Contracts.Portal.DataContracts.ServiceBookingInfo
                {
                    OrderAmount = 1,
                    ServiceID = item.ID,
                    TargetID = rsBookingInfo.TargetID,
                    Comment = rsBookingInfo.Comment,
                }));
            }

            if (requiredServicesBookingInfo.Count > 0)
            {
                CreateBookingsInternal(requiredServicesBookingInfo, serviceBookings);
            }
        }

        /// <summary>
        /// Immutable snapshot of the fields the linking pass compares. FromServiceBookingInfo reads
        /// info.Service, so the loaded bookings must carry their service.
        /// </summary>
        private sealed class BookingRelationData
        {
            private BookingRelationData(Guid fragmentID, Guid serviceID, Guid targetID, bool allowIdenticalInstances)
            {
                this.FragmentID = fragmentID;
                this.ServiceID = serviceID;
                this.TargetID = targetID;
                this.AllowIdenticalInstances = allowIdenticalInstances;
            }

            public Guid FragmentID { get; }

            public Guid ServiceID { get; }

            public Guid TargetID { get; }

            public bool AllowIdenticalInstances { get; }

            public static BookingRelationData FromServiceBookingInfo(SPS.Contracts.Portal.DataContracts.ServiceBookingInfo info)
            {
                return new BookingRelationData(info.FragmentID, info.ServiceID, info.TargetID, info.Service.AllowIdenticalInstances);
            }
        }

        /// <summary>
        /// Node of the preparation tree. Children hold combined elements, additional services and
        /// the adjustment booking, and Type defaults to Oridinary.
        /// </summary>
        private class CreateServiceBookingEntry
        {
            public CreateServiceBookingEntry()
            {
                Children = new List<CreateServiceBookingEntry>();
                Type = BookingEntryType.Oridinary;
            }

            public List<CreateServiceBookingEntry> Children { get; }

            public SPS.Contracts.Portal.DataContracts.ServiceBookingInfo BookingInfo { get; set; }

            public ServiceInfo Service { get; set; }

            public BookingEntryType Type { get; set; }
        }

        /// <summary>
        /// Hidden bookings are free and skip the target and form checks. AdditionalService bookings
        /// are flagged on the row. AdjustedBooking entries are saved before their parent and kept
        /// out of the normal child loop.
        /// </summary>
        private enum BookingEntryType
        {
            Oridinary,
            Hidden,
            AdditionalService,
            AdjustedBooking,
        }
    }
}
