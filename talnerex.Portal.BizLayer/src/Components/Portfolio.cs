/*
 * Builds the service catalog data the portal shows: it finds which catalogs a user or audience may
 * use, searches and pages services through them, loads full service details with their combined,
 * additional, required and excluding services, and prices orders. A price comes from matching a
 * service to an item of the allowed catalog with the smallest Ranking, taken from a cached list of
 * all catalogs with their items, and then either copying that item's custom price or converting
 * the base price into the catalog or requested currency. Two static caches are created lazily with
 * a ten-minute lifetime when a cache provider is resolved: one holds that catalog list and one
 * holds each user's catalogs. ClearCatalogsCache removes the catalog key and the tracked user keys
 * from the default cache. Order pricing first collects the booked element paths, then loads each
 * service and recursively adds pricing lines and calculation records, which Order.CalculateCosts
 * totals.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections.Generic;

using Valnonex.Common;
using Valnonex.Common.Collections;
using Valnonex.BizLogic.Common.Utility;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.Hosting.Contracts;
using System.Collections.Concurrent;

using talnerex.SPS.Security;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Contracts;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.Bizlayer.Components;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Declares no instance fields; all state below is static, so every instance and thread shares
	/// the same caches and the same key bag.
	/// </summary>
	public class Portfolio : IServiceCatalogPortfolio
	{
		/// <summary>
		/// Key of the single entry that holds the full catalog list; ClearCatalogsCache removes the
		/// same key.
		/// </summary>
		private const string _catalogsCacheKey = "SVC_Catalogs";
		/// <summary>
		/// Alias of the computed search-text score column; GetServices also looks for this name in
		/// the caller's OrderBy to choose a sort direction.
		/// </summary>
		private const string _searchCriteriaRelevanceAttribute = "RelevanceIndex";
		/// <summary>
		/// Alias of the computed catalog-ranking column that is added when results are sorted by
		/// relevance.
		/// </summary>
		private const string _catalogRelevanceAttribute = "CatalogRelevanceIndex";

		/// <summary>
		/// Resolved once, when the type is initialized. When this is null both caches stay null and
		/// every lookup goes straight to the database.
		/// </summary>
		private static readonly ICacheProvider _cacheProvider = ContainerFactory.Resolver?.Get<ICacheProvider>();
		/// <summary>
		/// Guards the one-time creation of _catalogCache in the double-checked block of
		/// CatalogsWithCatalogItems.
		/// </summary>
		private static readonly object _catalogCacheLock = new object();
		/// <summary>
		/// Guards the one-time creation of _userCatalogCache in GetUserCatalogs.
		/// </summary>
		private static readonly object _userCatalogCacheLock = new object();
		/// <summary>
		/// Holds at most one entry, under _catalogsCacheKey: every catalog that has an active
		/// currency, together with its items.
		/// </summary>
		private static ICollectionCache<string, CatalogPortfolioInfo[]> _catalogCache;
		/// <summary>
		/// Maps a user id to the catalogs that user's audience filter allows. GetUserCatalogs fills
		/// it and intersects the entries when several users are given.
		/// </summary>
		private static ICollectionCache<Guid, CatalogInfo[]> _userCatalogCache;
		/// <summary>
		/// Records the user ids added to the user cache, so ClearCatalogsCache can remove them by
		/// their string form. It is a concurrent bag because GetUserCatalogs may add ids from
		/// parallel requests without taking a lock.
		/// </summary>
		private static ConcurrentBag<System.Guid> _cachedUserIDKeys = new ConcurrentBag<Guid>();
		/// <summary>
		/// Returns all catalogs with their items. The result is cached when a provider exists and
		/// is reloaded through GetAllCatalogsInfo on every access when none exists.
		/// GetCatalogsRelatedToService reads it once per matched service, so without a provider
		/// each service row triggers a full catalog-item query.
		/// </summary>
		private static CatalogPortfolioInfo[] CatalogsWithCatalogItems
		{
			get
			{
				// Double-checked creation: the outer test avoids the lock on the common path, and
				// the inner test stops a second thread from replacing a cache that another thread
				// just created.
				if (_cacheProvider != null && _catalogCache == null)
					lock (_catalogCacheLock)
						if (_catalogCache == null)
							_catalogCache = _cacheProvider.Create<string, CatalogPortfolioInfo[]>(TimeSpan.FromMinutes(10));

				// AddOrGetExisting runs GetAllCatalogsInfo only when the key is missing. The
				// right-hand fallback covers the case where no cache could be created.
				return _catalogCache?.AddOrGetExisting(_catalogsCacheKey, GetAllCatalogsInfo) ?? GetAllCatalogsInfo();
			}
		}



		#region IServiceCatalogPortfolio imps

		/// <summary>
		/// Removes, from CacheDefault.Instance, the catalog list key and one key per user id
		/// recorded in _cachedUserIDKeys; each user id is turned into its string form.
		/// </summary>
		public void ClearCatalogsCache()
		{
			var cacheManager = CacheDefault.Instance;
			cacheManager.Remove(_catalogsCacheKey);
			foreach (var id in _cachedUserIDKeys)
			{
				cacheManager.Remove(id.ToString());
			}
			// Replaces the bag with an empty one, so only user lookups made after the clear are
			// tracked for the next clear.
			_cachedUserIDKeys = new ConcurrentBag<Guid>();
		}

		/// <summary>
		/// Works out the catalogs the requesting users may search, applying the explicit-catalog
		/// and selection-mode rules, and runs the search with them.
		/// </summary>
		public ServicesSearchResponse GetServices(ServicesSearchRequest request)
		{
			return GetServices(request, GetServicesCatalogsAllowedForUser(request));
		}

		/// <summary>
		/// Converts the prices in place into the client currency, walking nested services
		/// recursively. The source currency is the catalog currency only when the service's catalog
		/// has custom prices; otherwise null is passed and CurrencyHelper picks the source. Only
		/// Price and the three additional charges are scaled here; ChargeInSet is left as it is.
		/// </summary>
		public void ConvertPricesToClientCurrency(IEnumerable<IServicePriceData> services, string clientCurrencyCode)
		{
			// A null list or an empty currency code leaves every price unchanged.
			if (services == null || string.IsNullOrEmpty(clientCurrencyCode))
			{
				return;
			}

			foreach (var service in services)
			{
				// The rate multiplies each amount. For example, a rate of 1.1 turns a Price of 100
				// into 110 and an installation charge of 20 into 22.
				var exchangeRateInfo = CurrencyHelper.GetCurrencyRate(clientCurrencyCode, service.Catalog != null && service.Catalog.IsCustomPrice ? service.Catalog.CurrencyCode : null);
				var rate = exchangeRateInfo.Rate;

				// A rate of exactly one skips the multiplications, since they would not change any
				// value.
				if (rate != decimal.One)
				{
					service.Price *= rate;
					service.AdditionalInstallationCharge *= rate;
					service.AdditionalUninstallationCharge *= rate;
					service.AdditionalRepairCharge *= rate;
				}

				// Details also carry required, child and uninstallation services, and each is
				// converted with the same client currency.
				if (service is ServiceInfoDetail serviceDetails)
				{
					ConvertPricesToClientCurrency(serviceDetails.RequiredServices, clientCurrencyCode);
					ConvertPricesToClientCurrency(serviceDetails.ChildServices, clientCurrencyCode);
					if (serviceDetails.UnInstallationService != null)
					{
						ConvertPricesToClientCurrency(new[] { serviceDetails.UnInstallationService },
							clientCurrencyCode);
					}
				}

				// A ServiceInfoDetail also passes this ServiceInfo test, so for details both
				// branches run and the installation service is converted as well.
				if (service is ServiceInfo serviceInfo)
				{
					if (serviceInfo.InstallationService != null)
					{
						ConvertPricesToClientCurrency(new[] { serviceInfo.InstallationService }, clientCurrencyCode);
					}
				}
			}
		}

		/// <summary>
		/// Builds details for an arbitrary audience (user, role, location, org unit) instead of the
		/// current user. It first loads the catalogs that audience sees and then restricts the
		/// detail load to them.
		/// </summary>
		public ServiceInfoDetail GetServiceDetailsPreview(ServiceDetailsPreviewInfo previewInfo)
		{
			var catalogs =
				GetCatalogs(new CatalogAudienceFilters
				{
					UserId = previewInfo.UserId,
					RoleId = previewInfo.RoleId,
					LocationId = previewInfo.LocationId,
					OrgUnitId = previewInfo.OrgUnitId
				});
			// The preview user becomes the only recipient, which the detail load uses for required
			// and excluding services.
			ServiceRequestInfo requestInfo = new ServiceRequestInfo { ServiceId = previewInfo.ServiceId, UserIDs = new[] { previewInfo.UserId } };
			return GetServiceDetails(requestInfo, Array.ConvertAll(catalogs, cat => cat.Id), false);
		}

		/// <summary>
		/// Prices one order for its recipient. The recipient's currency is used for the totals,
		/// each booked service is loaded, AddServicePricing adds lines and calculations
		/// recursively, and Order.CalculateCosts sums the calculations. ServiceCount counts the
		/// directly booked, child and installation-service lines that AddServicePricing reports.
		/// </summary>
		public OrderPricingDetails GetOrderPricing(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos)
		{
			// Memoizes details of plain services by id, so repeated bookings of one service load
			// it once.
			Dictionary<Guid, ServiceInfoDetail> collectedServiceDetails = new Dictionary<Guid, ServiceInfoDetail>();
			List<CalculationInfo> calculations = new List<CalculationInfo>();
			List<ServicePricingDetails> pricings = new List<ServicePricingDetails>();
			Guid recipientId = orderInfo.RecipientID;
			Guid catalogId = orderInfo.CatalogId;
			var userCurrency = CurrencyHelper.GetUserCurrency(orderInfo.RecipientID);
			int itemsCount = 0;
			var elementHierarchy = new List<string>();
			// Collects the path keys of every booked child element across all bookings before the
			// loop; combined services are pruned against this shared set.
			FillServiceElementHierarchy(elementHierarchy, bookingInfos);
			foreach (ServiceBookingInfo book in bookingInfos)
			{
				Guid serviceId = book.ServiceID;
				int amount = book.OrderAmount;
				if (!collectedServiceDetails.TryGetValue(serviceId, out var currentService))
				{
					ServiceRequestInfo request = new ServiceRequestInfo
					{
						ServiceId = serviceId,
						UserIDs = new[] { recipientId },
						CatalogId = catalogId,
						IgnoreCatalogRestricitions = catalogId == Guid.Empty
					};
					// This overload resolves catalogs itself: the order's catalog when one is set,
					// otherwise the recipient's catalogs.
					currentService = GetServiceDetails(request, false);
					if (currentService.IsCombinedService)
					{
						// A combined service keeps only the child elements whose path is in the
						// hierarchy. Because a combined service is not memoized, each of its
						// bookings reloads it and prunes the freshly loaded copy.
						currentService.ChildServices = FilterChildItems(currentService.ChildServices, elementHierarchy, null);
					}
					else
					{
						collectedServiceDetails.Add(serviceId, currentService);
					}
				}

				// Top-level bookings have no parent service or parent calculation. The returned
				// count includes child and installation-service lines.
				itemsCount += AddServicePricing(book, currentService, null, null, amount, pricings, calculations, userCurrency.CurrencyCode);
			}

			// The total is computed over every calculation record gathered, including child
			// records whose Surcharge a child may have raised.
			var orderCost = Order.CalculateCosts(calculations.ToArray());

			OrderPricingDetails details = new OrderPricingDetails
			{
				ServiceDetails = pricings.ToArray(),
				ServiceCount = itemsCount,
				TotalPrice = orderCost.Total,
				Currency = userCurrency.CurrencySymbol,
				CurrencyCode = userCurrency.CurrencyCode,
				CurrencyId = userCurrency.ID
			};

			return details;
		}

		/// <summary>
		/// Builds a path key as parentPrefix + "_" + id; an empty id leaves nothing after the
		/// underscore. With a null parent and element A the key is "_A", and a child element B
		/// under it gives "_A_B".
		/// </summary>
		private static string GetServiceElementPrefix(Guid serviceElementId, string parentPrefix)
		{
			string elementIdString = serviceElementId == Guid.Empty ? "" : serviceElementId.ToString();
			return parentPrefix + "_" + elementIdString;
		}

		/// <summary>
		/// Adds a path key for each booking that has a parent, either an object or a
		/// ParentBookingId, and recurses into its children with that key as prefix. A top-level
		/// booking adds nothing and passes a null prefix, so its direct children produce keys like
		/// "_E1". This matches FilterChildItems, which starts with a null prefix and uses
		/// ServiceGroupId where this method uses ServiceElementID.
		/// </summary>
		private static void FillServiceElementHierarchy(ICollection<string> hierarchy, IEnumerable<ServiceBookingInfo> bookingInfos, string parentPrefix = null)
		{
			foreach (var booking in bookingInfos)
			{
				var prefix = booking.Parent != null || booking.ParentBookingId != Guid.Empty
					? GetServiceElementPrefix(booking.ServiceElementID, parentPrefix)
					: null;
				if (!string.IsNullOrEmpty(prefix))
				{
					hierarchy.Add(prefix);
				}
				if (booking.ChildServices != null)
				{
					FillServiceElementHierarchy(hierarchy, booking.ChildServices, prefix);
				}
			}
		}

		/// <summary>
		/// Keeps the child items whose path key, built from ServiceGroupId, is in selectedElements
		/// and prunes their children the same way. It overwrites each kept item's ChildServices. A
		/// null or empty input returns null, not an empty array, and an item that is not selected
		/// drops its whole subtree.
		/// </summary>
		private static CombinedServiceElementInfo[] FilterChildItems(CombinedServiceElementInfo[] items, IList<string> selectedElements, string parentPrefix)
		{
			if (items == null || items.Length <= 0)
			{
				return null;
			}
			var list = new List<CombinedServiceElementInfo>();
			foreach (var item in items)
			{
				var servicePrefix = GetServiceElementPrefix(item.ServiceGroupId, parentPrefix);
				if (selectedElements.Contains(servicePrefix))
				{
					list.Add(item);
					item.ChildServices = FilterChildItems(item.ChildServices, selectedElements, servicePrefix);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Loads service details for the requesting users. If no user id is given, or any id is
		/// empty, the current interactive user is used instead. An explicit CatalogId is used on
		/// its own and is not checked against the user's catalogs.
		/// </summary>
		public ServiceInfoDetail GetServiceDetails(ServiceRequestInfo serviceRequest, bool includeAlreadyOrderedRequired = false)
		{
			Guid[] userIDs = serviceRequest.UserIDs;
			if (userIDs == null || userIDs.Length == 0 || userIDs.Contains(Guid.Empty))
			{
				userIDs = new[] { SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID };
			}

			Guid[] catalogsAllowedForUser = serviceRequest.CatalogId != Guid.Empty ? new[] { serviceRequest.CatalogId } : GetUserCatalogIDs(userIDs);

			// Unlike the overload below, which throws, this one returns null when no catalog
			// applies.
			if (CatalogIsNotAllowed(serviceRequest, catalogsAllowedForUser))
			{
				return null;
			}

			return GetServiceDetails(serviceRequest, catalogsAllowedForUser, includeAlreadyOrderedRequired);
		}

		/// <summary>
		/// Maps each catalog fragment id to its object id in a single query over the distinct ids.
		/// Ids that are not found are absent from the result.
		/// </summary>
		public Dictionary<Guid, Guid> GetCatalogsObjectId(IEnumerable<Guid> catalogIds)
		{
			var rows = FragmentRequestBase.SimpleLoad(
				PortalConsts.SpsPortfolioClassBaseId,
				"ID, [Expression-ObjectId] as oId",
				AsqlHelper.BuildInCondition("ID", catalogIds.Distinct())).Rows;
			var results = new Dictionary<Guid, Guid>();
			for (int i = 0; i < rows.Count; i++)
			{
				results.Add(ConvertHelper.ParseGuid(rows[i]["ID"]), ConvertHelper.ParseGuid(rows[i]["oId"]));
			}
			return results;
		}

		/// <summary>
		/// True only when all three hold: restrictions are not ignored, the allowed list is empty,
		/// and the selection mode is anything but AllCatalogs. The mode comes from the request or,
		/// when the request has none, from global configuration. For example, an empty list with
		/// mode AllCatalogs is still allowed.
		/// </summary>
		protected bool CatalogIsNotAllowed(ServiceRequestInfo serviceRequest, Guid[] catalogsAllowedForUser)
		{
			return
				!serviceRequest.IgnoreCatalogRestricitions &&
				catalogsAllowedForUser.Length == 0 &&
				(byte)(serviceRequest.CatalogSelectionMode ?? GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowPortfolioSelection) != (byte)PortfolioSelectionMode.AllCatalogs;
		}



		/// <summary>
		/// Loads one service by ID or ObjectId together with everything the detail view needs. The
		/// root row comes first, then combined-service children or the additional install,
		/// uninstall and repair services, then prices, units, excluding services, required services
		/// and ordering flags. It throws when no id is given, when no catalog is allowed, or when
		/// the row is missing.
		/// </summary>
		public ServiceInfoDetail GetServiceDetails(ServiceRequestInfo serviceRequest, Guid[] catalogsAllowedForUser, bool includeAlreadyOrderedRequired = false)
		{
			Guid[] userIDs = serviceRequest.UserIDs;
			if (userIDs == null || userIDs.Length <= 0 || userIDs.Contains(Guid.Empty))
			{
				userIDs = new[] { SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID };
			}
			if (serviceRequest.ServiceId == Guid.Empty && serviceRequest.ServiceObjectId == Guid.Empty)
			{
				throw new ArgumentException("Service Id(ObjectId) is not specified", nameof(serviceRequest));
			}

			if (CatalogIsNotAllowed(serviceRequest, catalogsAllowedForUser))
			{
				throw new InvalidOperationException("No Catalog is allowed for current User");
			}

			// Both placeholders are empty, so the aliases come out unprefixed. The same list is
			// reused below to load the additional services.
			var columns = string.Format(
								@"	{0}ID As {1}ServiceID,
	{0}[Expression-ObjectID] As {1}ServiceObjectID,
	{0}Name as {1}ServiceName,
	ISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,
	{0}ArticleID as {1}ServiceNumber,
	{0}SSPImagePath As {1}PortalImagePath,
	{0}SSPIconPath As {1}PortalIconPath,
	{0}CreateMultipleBookings as {1}CreateMultipleBookings,
	{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,
	{0}TargetType as {1}TargetType,
	{0}TargetType.DisplayString as {1}TargetTypeDisplayString,
	{0}PaymentCycle As {1}PaymentCycle,
	{0}PaymentMethod As {1}PaymentMethod,
	{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,
	{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,
	{0}Amount As {1}PaymentAmount,
	{0}Amount__CC As {1}PaymentAmountCC,
	{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,
	{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,
	{0}AdditionalInstallationService As {1}AdditionalInstallationService,
	{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,
	{0}AdditionalRepairService As {1}AdditionalRepairService,
	{0}AmountUninstallation As {1}AmountUninstallation,
	{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,
	{0}AmountRepair As {1}AmountRepair,
	{0}AmountInstallation as {1}AmountInstallation,
	{0}InstallationCharge as {1}ChargeType,
	{0}UninstallationCharge as {1}UninstallChargeType,
	{0}RepairCharge as {1}RepairChargeType,
	{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,
	{0}SSPFormTypeID As {1}CustomFormTypeID,
	{0}T(SPSCommonClassBase).State as {1}ServiceState,
	{0}SSPFormIsOptional as {1}SSPFormIsOptional,
	{0}Software as {1}SoftwareID,
	{0}SKU as {1}SkuID,
	{0}ServiceType as {1}ServiceType,
	{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString,
	{0}UninstallationMode as {1}UninstallationMode,
	{0}RepairMode as {1}RepairMode,
	{0}SSPDescription as {1}SSPDescription,
	{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,
	{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,
	{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,
	{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString,
	{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,
	{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,
	{0}InstanceTypeId as {1}InstanceTypeId,
	{0}ProvisioningProcess as {1}ProvisioningProcess,
	{0}MinDeliveryTime AS {1}MinDeliveryTime,
	{0}MinDeliveryTimeUnit AS {1}MinDeliveryTimeUnit,
	{0}MaxDeliveryTime AS {1}MaxDeliveryTime,
	{0}MaxDeliveryTimeUnit AS {1}MaxDeliveryTimeUnit,
	{0}PrerequisitesAsql AS {1}PrerequisitesAsql,
	{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,
	{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,
	{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,
	{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,
	{0}T(SPSRatingSummaryClassBase).[Count] as {1}RateCount,
	{0}T(SPSRatingSummaryClassBase).[Average] as {1}RateAverage,
	CASE WHEN EXISTS(SUBQUERY(
						[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1,
						R1.id,
						base.{0}ID = R1.RequiredServices
					)) THEN 1 ELSE 0 END AS {1}HasRequiredServices,
	{0}Featured as {1}Featured,
	{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
	{0}ServiceFormMode as {1}ServiceFormMode,
	{0}ConsiderTarget AS {1}ConsiderTarget", "", "");

			// Builds the active-currency condition for the portArt alias.
			var portfolioCurrencyExpression = GetCatalogCurrencyExpression("portArt");
			// AvailabeToUser is 1 when some top-level, visible catalog item for this service lies
			// in one of the allowed catalogs and that catalog's currency is set and active.
			string subQuery = $"base.ID = portArt.Service AND portArt.Parent IS NULL AND portArt.Visible = 1 AND portArt.T(SPSPortfolioClassBase).ID IN (@allowedCatalogs) AND {portfolioCurrencyExpression}";
			var request = new FragmentRequestBase(
				PortalConsts.ServiceClassBaseID,
				ColumnSelectOption.IncludeListedInDefaultColumns,
				columns + ", T(SPSCommonClassBase).TypeID As ObjectType, [Expression-ObjectId] as ObjectId, CASE WHEN Exists(SubQuery(SVCPortfolioClassServiceItem as portArt, portArt.ID, " + subQuery + ")) THEN 1 ELSE 0 END AS AvailabeToUser");
			// Binds the allowed catalog ids to the IN list of the availability subquery.
			request.AsqlParameters.Add("@allowedCatalogs", catalogsAllowedForUser);
			// When both ids are given, ServiceId wins over ServiceObjectId.
			request.Where = serviceRequest.ServiceId != Guid.Empty
				? $"ID = '{serviceRequest.ServiceId}'"
				: $"[Expression-ObjectId] = '{serviceRequest.ServiceObjectId}'";
			request.SuppressSecurityColumns = true;
			request.SuppressRecompile = Valnonex.BizLogic.Common.Utility.DataLayerHelper.UseSuppressRecompile();
			request.Load();

			// Only the first row is used.
			var table = request.DataSet.Tables[0];
			if (table.Rows.Count == 0)
			{
				throw new InvalidOperationException(serviceRequest.ServiceId != Guid.Empty ? $"Service with ID ='{serviceRequest.ServiceId}' not found" : $"Service with ObjectId ='{serviceRequest.ServiceObjectId}' not found");
			}

			var requestRow = table.Rows[0];

			// The object type decides whether the service is plain or combined; a combined one
			// gets a second load of its child elements below.
			var serviceType = CombinedServiceBuilder.GetCombinedServiceTypeFromTypeId((Guid)requestRow["ObjectType"]);
			ServiceInfoDetail serviceDetails = new ServiceInfoDetail();
			// The helper fills the common fields from the row, and the following lines set the
			// detail-only fields.
			ServiceHelper.FillServiceInfoFromDataRow(serviceDetails, requestRow);
			serviceDetails.ObjectID = Valnonex.Common.ConvertHelper.ParseGuid(requestRow["ObjectId"], Guid.Empty);
			serviceDetails.CombinedServiceType = serviceType;
			serviceDetails.ServiceTypeDisplayString = Valnonex.Common.ConvertHelper.ParseString(requestRow["ServiceTypeDisplayString"], "");
			serviceDetails.ServiceType = Valnonex.Common.ConvertHelper.ParseInt(requestRow["ServiceType"], 0);
			serviceDetails.AvailabeToUser = Valnonex.Common.ConvertHelper.ParseBool(requestRow["AvailabeToUser"], false);
			serviceDetails.ServiceName = requestRow["ServiceName"].ToString();
			serviceDetails.ServicePortalName = requestRow["ServicePortalName"].ToString();
			// Must run after the row fill, because it formats the delivery-time fields already on
			// serviceDetails.
			InitServiceDeliveryTime(serviceDetails);

			// Registry of every service reached from this one, starting with the root. Combined
			// children and additional services are added to it, and the excluding and required
			// service loads below work on its entries.
			Dictionary<Guid, ServiceInfo> collectedServices = new Dictionary<Guid, ServiceInfo>
			{
				[serviceDetails.ID] = serviceDetails
			};

			if (serviceType != CombinedServiceType.Service)
			{
				//additional combined service info load
				var combinedLoader = new CombinedServiceBuilder(catalogsAllowedForUser, null)
				{
					IgnoreCatalogRestricitions = serviceRequest.IgnoreCatalogRestricitions,
					IgnoreServiceState = serviceRequest.IgnoreServiceState
				};
				// Loads the combined structure with the same catalogs and the same restriction and
				// state flags as the request.
				var combinedService = combinedLoader.GetCombinedServiceInfoById(serviceDetails.ID, serviceType, "");

				// The conversion also registers each child service in collectedServices.
				serviceDetails.ChildServices = CombinedServiceBuilder.ConvertServiceElements(combinedService.ChildElements, collectedServices, true);
				serviceDetails.InstallationService = combinedService.InstallationService;
				serviceDetails.UnInstallationService = combinedService.UnInstallationService;
				serviceDetails.RepairService = combinedService.RepairService;
				serviceDetails.TotalCosts = combinedService.TotalCosts;
			}
			if (!serviceRequest.SkipLoadingRates)
			{
				InitRatings(serviceDetails, requestRow);
			}
			// Charges are set up before the additional-service ids are read below.
			ServiceHelper.InitServiceCharges(serviceDetails);

			// Lists only the additional services that the combined builder did not already supply,
			// so that one query can load them all.
			var necessaryIds = new List<Guid>();
			if (serviceDetails.AdditionalInstallationService != Guid.Empty && serviceDetails.InstallationService == null)
				necessaryIds.Add(serviceDetails.AdditionalInstallationService);
			if (serviceDetails.AdditionalUninstallationService != Guid.Empty && serviceDetails.UnInstallationService == null)
				necessaryIds.Add(serviceDetails.AdditionalUninstallationService);
			if (serviceDetails.AdditionalRepairService != Guid.Empty && serviceDetails.RepairService == null)
				necessaryIds.Add(serviceDetails.AdditionalRepairService);
			if (necessaryIds.Count > 0)
			{
				var dataRows =
					FragmentRequestBase.SimpleLoad(
						PortalConsts.ServiceClassBaseID,
						columns,
						AsqlHelper.BuildInCondition("ID", necessaryIds))
						.Rows;
				// Each loaded row is tested against all three slots, so one service can fill
				// installation, uninstallation and repair at once.
				foreach (ServiceInfo serv in
				dataRows
					.Cast<DataRow>()
					.Select(r => GetAdditionalServiceInfo(r, "", collectedServices, true)))
				{
					if (serviceDetails.AdditionalInstallationService == serv.ID)
					{
						serviceDetails.InstallationService = new ServiceInfoDetail(serv);
					}
					if (serviceDetails.AdditionalUninstallationService == serv.ID)
					{
						serviceDetails.UnInstallationService = new ServiceInfoDetail(serv);
					}
					if (serviceDetails.AdditionalRepairService == serv.ID)
					{
						serviceDetails.RepairService = new ServiceInfoDetail(serv);
					}
				}
			}

			// The root is priced against all allowed catalogs, and IncludeHidden lets hidden
			// catalog items match.
			AdjustServicePrices(serviceDetails, catalogsAllowedForUser, null, serviceRequest.IncludeHidden);
			// The installation, uninstallation and repair services are priced only in the catalog
			// the root was matched to, or against no catalog when the root has none. When a
			// service is absent or has an empty id, its reference id is cleared so callers see no
			// such service.
			if (serviceDetails.InstallationService != null && serviceDetails.InstallationService.GetId() != Guid.Empty)
			{
				AdjustServicePrices(serviceDetails.InstallationService, serviceDetails.Catalog != null ? new[] { serviceDetails.Catalog.Id } : Array.Empty<Guid>());
			}
			else
			{
				serviceDetails.AdditionalInstallationService = Guid.Empty;
			}
			if (serviceDetails.UnInstallationService != null && serviceDetails.UnInstallationService.GetId() != Guid.Empty)
			{
				AdjustServicePrices(serviceDetails.UnInstallationService, serviceDetails.Catalog != null ? new[] { serviceDetails.Catalog.Id } : Array.Empty<Guid>());
			}
			else
			{
				serviceDetails.AdditionalUninstallationService = Guid.Empty;
			}
			if (serviceDetails.RepairService != null && serviceDetails.RepairService.GetId() != Guid.Empty)
			{
				AdjustServicePrices(serviceDetails.RepairService, serviceDetails.Catalog != null ? new[] { serviceDetails.Catalog.Id } : Array.Empty<Guid>());
			}
			else
			{
				serviceDetails.AdditionalRepairService = Guid.Empty;
			}

			// Available units take extra queries and are loaded only on request.
			if (serviceRequest.LoadAvailableUnits)
			{
				InitAvailableUnits(serviceDetails);
			}

			if (!serviceRequest.SkipLoadingExclusiveServices)
			{
				// Only collected services flagged as having excluding services are queried, in one
				// call for all of them and all recipients.
				var services = collectedServices.Values.Where(s => s.HasExcludingServices).Select(s => s.ID).ToArray();
				if (services.Any())
				{
					//load exculding services
					var serviceExcludingServices = ServiceHelper.GetUserServicesExcludingForServices(services, userIDs);
					if (serviceExcludingServices.Count > 0)
					{
						foreach (var serviceExcluding in serviceExcludingServices)
						{
							if (collectedServices.TryGetValue(serviceExcluding.Key, out var service))
							{
								// Each excluding service becomes a ServiceData with the id and
								// name from the returned pair.
								service.ExclusiveServices = serviceExcluding.Value.Select(pair => new ServiceData { Id = pair.Key, Name = pair.Value }).ToArray();
							}
						}
					}
				}
			}

			if (!serviceRequest.SkipLoadingRequiredServices)
			{
				// Required services are priced in the root's catalog when it has one, otherwise in
				// every allowed catalog.
				InitRequiredServices(userIDs, collectedServices, serviceDetails.Catalog != null ? new[] { serviceDetails.Catalog.Id } : catalogsAllowedForUser, !serviceRequest.SkipLoadingRelatedRequiredServices, includeAlreadyOrderedRequired);

				if (serviceType == CombinedServiceType.Service)
				{
					// For a plain service, total costs are computed here, and only when required
					// services were loaded; combined services took TotalCosts from the builder
					// above.
					serviceDetails.TotalCosts = CombinedServiceCosts.CalculateServicesTotal(new GetCombinedServiceCostsInfo
					{
						CombinedServiceType = serviceDetails.CombinedServiceType,
						CombinedServiceId = serviceDetails.ID,
						OrderRecipientIDs = userIDs
					});
				}
			}

			// Runs last, after the children, required services and additional services are in
			// place, because the flags depend on all of them.
			InitFlagServiceRequiredInfoForOrderingAndRequireConfiguration(serviceDetails, serviceDetails.ChildServices);

			if (serviceRequest.LoadRelatedServicesAndBookings)
			{
				InitRelatedObjectsData(serviceDetails, serviceDetails.ObjectID);
			}

			return serviceDetails;
		}

		/// <summary>
		/// Fills the related-object lists: the services, bundles, groups and config groups that
		/// contain this service or name it as related, and the activities that reference it. Does
		/// nothing for null details or an empty object id, and leaves a list unset when nothing is
		/// found.
		/// </summary>
		private void InitRelatedObjectsData(ServiceInfoDetail serviceDetails, Guid serviceObjectId)
		{
			if (serviceDetails == null || serviceObjectId == Guid.Empty)
			{
				return;
			}

			// The CASE yields 1 for bundle use, 2 for config group, 3 for group and 0 otherwise.
			// That number is cast straight to CombinedServiceType below, so the split depends on
			// that enum's numbering.
			var columns = new List<string>(new[]
				{
					"[Id] as FragmentId",
					"[Expression-ObjectId] as ObjId",
					"CASE WHEN UsedInTypeSVCServiceTypeBundle IS NOT NULL THEN 1 WHEN UsedInTypeSVCServiceTypeConfigGroup IS NOT NULL THEN 2 WHEN UsedInTypeSPSArticleTypeGroup IS NOT NULL THEN 3 ELSE 0 END AS ServiceType"
				});
			var fragments =
				FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
				    string.Join(",", columns),
				    $"T(SPSArticleGroupClassArticle).Article.[Expression-ObjectID] = '{serviceObjectId}' OR RelatedArticle.[Expression-ObjectID] = '{serviceObjectId}'")
			    .Rows;
			List<ServiceInfo> relatedFragments = new List<ServiceInfo>();
			foreach (DataRow fragment in fragments)
			{
				relatedFragments.Add(new ServiceInfo
				{
					ID = Valnonex.Common.ConvertHelper.ParseGuid(fragment["FragmentId"],Guid.Empty),
				    ObjectID = Valnonex.Common.ConvertHelper.ParseGuid(fragment["ObjId"], Guid.Empty),
					CombinedServiceType = (CombinedServiceType)Valnonex.Common.ConvertHelper.ParseInt(fragment["ServiceType"], 0),
					ServiceType = Valnonex.Common.ConvertHelper.ParseInt(fragment["ServiceType"], 0)
				});
			}
			if (relatedFragments.Count > 0)
			{
				serviceDetails.RelatedServices = relatedFragments.Where(s => s.CombinedServiceType == CombinedServiceType.Service).ToArray();
				serviceDetails.RelatedServiceBundles = relatedFragments.Where(s => s.CombinedServiceType == CombinedServiceType.Bundle).ToArray();
				serviceDetails.RelatedServiceGroups = relatedFragments.Where(s => s.CombinedServiceType == CombinedServiceType.Group).ToArray();
				serviceDetails.RelatedServiceSets = relatedFragments.Where(s => s.CombinedServiceType == CombinedServiceType.ConfigGroup).ToArray();
			}


			// Matches activities that reference the service through Service, Services, or an
			// incident's ServiceAffected.
			var fragmentResult = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"), 
			    "ID as ActivityId",
				$"Service.[Expression-ObjectID] = '{serviceObjectId}' OR Services.[Expression-ObjectID] = '{serviceObjectId}' OR T(SPSActivityClassIncident).ServiceAffected.[Expression-ObjectID] = '{serviceObjectId}'");
			List<Guid> activityIds = new List<Guid>();
			foreach (DataRow activity in fragmentResult.Rows)
			{
				activityIds.Add(Valnonex.Common.ConvertHelper.ParseGuid(activity["ActivityId"], Guid.Empty));
			}
			if (activityIds.Count > 0)
			{
				serviceDetails.RelatedActivitiesId = activityIds.ToArray();
			}
		}

		/// <summary>
		/// Sets AvailableUnits from stock. First it counts the assets that share the service's SKU
		/// and are in a fixed state. When that gives zero and the service has software, it uses
		/// licences plus downgraded minus demand. Null details or an empty ID leave the value
		/// untouched; otherwise it is written, possibly as 0.
		/// </summary>
		private static void InitAvailableUnits(ServiceInfoDetail serviceDetails)
		{
			var availableUnits = 0;
			if (serviceDetails != null && serviceDetails.ID != Guid.Empty)
			{
				if (serviceDetails.SkuId != Guid.Empty)
				{
					// The asset count is read only when the row's SKU is not null.
					var assetResult = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
						"SubQuery(SPSAssetClassBase as at, count(at.*), at.SKU = base.SKU AND at.T(SPSCommonClassBase).State = 702) as AssetsCount, SKU as SKU",
						$"ID ='{serviceDetails.ID}'");
					if (assetResult.Rows.Count > 0 && !assetResult.Rows[0]["SKU"].Equals(DBNull.Value))
					{
						availableUnits = Valnonex.Common.ConvertHelper.ParseInt(assetResult.Rows[0]["AssetsCount"]);
					}
				}

				if (serviceDetails.SoftwareId != Guid.Empty && availableUnits == 0)
				{
					// A LicenseCount of -1 makes the expression null, which ISNULL then turns into
					// 0.
					var licenseResult = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
						"isnull((case When Software.LicenseCount = -1 then null else Software[LicenseCount + Downgraded - DemandCount] end),0) as SoftwareCount,isnull(Software.LicenseCount, 0) as LicenseCount, Software as Software", $"ID ='{serviceDetails.ID}'");
					if (licenseResult.Rows.Count > 0 && !licenseResult.Rows[0]["Software"].Equals(DBNull.Value))
					{
						availableUnits = Valnonex.Common.ConvertHelper.ParseInt(licenseResult.Rows[0]["SoftwareCount"]);
					}
				}

				serviceDetails.AvailableUnits = availableUnits;
			}
		}

		/// <summary>
		/// Builds a ServiceInfo from a row read with the given column prefix. A non-empty id is
		/// added to collectedServices if not already present; an empty id yields null.
		/// </summary>
		private static ServiceInfo GetAdditionalServiceInfo(DataRow requestRow, string prefix, Dictionary<Guid, ServiceInfo> collectedServices, bool fillPrices = true)
		{
			ServiceInfo result = new ServiceInfo();
			ServiceHelper.FillServiceInfoFromDataRow(result, requestRow, prefix, fillPrices);
			if (!collectedServices.ContainsKey(result.ID) && result.ID != Guid.Empty)
			{
				collectedServices.Add(result.ID, result);
			}

			return result.ID != Guid.Empty ? result : null;
		}

		/// <summary>
		/// Returns, for each service id, its required services. Required services the current user
		/// already has in a shopping cart are left out by the extra condition. Each returned
		/// required service, and its installation and uninstallation services, is priced in the
		/// allowed catalogs and the given currency. A null or empty id list returns an empty map.
		/// </summary>
		public IReadOnlyDictionary<Guid, ServiceInfo[]> GetRequiredServices(Guid[] servicesID, Guid[] orderRecipientIDs, Guid[] catalogsAllowedForUser, bool loadAllRequired = false, bool includeAlreadyOrderedRequired = false, string currencyCode = null)
		{
			Dictionary<Guid, ServiceInfo[]> results = new Dictionary<Guid, ServiceInfo[]>();
			if (servicesID != null && servicesID.Any())
			{
				Guid currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
				var requiredServices = ServiceHelper.GetRequiredServices(servicesID, orderRecipientIDs, $"(NOT EXISTS(SubQuery(SVCShoppingCartClassItem AS S, S.ID, S.Service = base.RelatedRequiredServices AND S.T(SVCShoppingCartClassBase).Requestor = '{currentUserId}')))", true, loadAllRequired, includeAlreadyOrderedRequired);
				if (requiredServices.Length > 0)
				{
					foreach (var serviceRow in requiredServices.Where(rs => rs.Value.RequiredServices != null))
					{
						foreach (var service in serviceRow.Value.RequiredServices)
						{
							AdjustServicePricesRec(service, catalogsAllowedForUser, currencyCode);
						}
					}
					// Every returned row becomes an entry, including rows whose RequiredServices
					// is null.
					results = requiredServices.ToDictionary(r => r.Key, r => r.Value.RequiredServices);
				}
			}
			return results;
		}

		/// <summary>
		/// Queries the required services of all collected services at once and assigns each
		/// non-null array to the collected service with the same id. Results for ids that are not
		/// in the collection are ignored.
		/// </summary>
		public void InitRequiredServices(Guid[] userIDs, IReadOnlyDictionary<Guid, ServiceInfo> collectedServices, Guid[] catalogsAllowedForUser, bool loadAllRequired, bool includeAlreadyOrderedRequired = false, string currencyCode = null)
		{
			Guid[] serviceIDs = collectedServices.Keys.ToArray();
			var requiredServices = GetRequiredServices(serviceIDs, userIDs, catalogsAllowedForUser, loadAllRequired, includeAlreadyOrderedRequired, currencyCode);
			foreach (var rs in requiredServices.Where(rs => rs.Value != null))
			{
				if (!collectedServices.TryGetValue(rs.Key, out var service))
				{
					continue;
				}

				service.RequiredServices = rs.Value;
			}
		}

		/// <summary>
		/// Prices a required service and then, recursively, its installation and uninstallation
		/// services, always with the visibility check on; the repair service is not visited.
		/// </summary>
		private void AdjustServicePricesRec(ServiceInfo service, Guid[] catalogsAllowedForUser, string currencyCode)
		{
			if (service != null)
			{
				AdjustServicePrices(service, catalogsAllowedForUser, null, false, false, currencyCode);
				AdjustServicePricesRec(service.InstallationService, catalogsAllowedForUser, currencyCode);
				AdjustServicePricesRec(service.UnInstallationService, catalogsAllowedForUser, currencyCode);
			}
		}

		/// <summary>
		/// Returns the catalogs common to all given users. Each user's list comes from the cache or
		/// from an audience query. Aggregate keeps those in the later list that also appear in the
		/// earlier one, so the order follows the last user. For example, [C1, C2] and [C2, C3] give
		/// [C2]. A null or empty id array gives an empty array.
		/// </summary>
		public CatalogInfo[] GetUserCatalogs(Guid[] userIDs)
		{
			CatalogInfo[] catalogs;
			if (userIDs != null && userIDs.Length > 0)
			{
				if (_userCatalogCache == null)
					lock (_userCatalogCacheLock)
						if (_userCatalogCache == null) _userCatalogCache = _cacheProvider?.Create<Guid, CatalogInfo[]>(TimeSpan.FromMinutes(10));
				catalogs = userIDs
					.Select(userID =>
					{
						//can't use the GetOrAdd since Cache.Add(key,value) can return null instead of added object
						if (_userCatalogCache?.TryGetEntry(userID, out _) == false)
						{
							// The id is recorded before the entry is added so that
							// ClearCatalogsCache can remove it later. When no cache exists the
							// check is skipped.
							_cachedUserIDKeys.Add(userID);
						}
						return (_userCatalogCache?.AddOrGetExisting(userID, () => GetCatalogs(new CatalogAudienceFilters { UserId = userID })) ?? GetCatalogs(new CatalogAudienceFilters { UserId = userID })).ToList();
					})
					.Aggregate((list1, list2) => list2.FindAll(info => list1.Find(it => it.Id == info.Id) != null))
					.ToArray();
			}
			else
			{
				catalogs = Array.Empty<CatalogInfo>();
			}

			return catalogs;
		}

		/// <summary>
		/// Returns only the ids of GetUserCatalogs, or an empty array for a null result.
		/// </summary>
		public Guid[] GetUserCatalogIDs(Guid[] userIDs)
		{
			var catalogs = GetUserCatalogs(userIDs);

			return catalogs != null ? Array.ConvertAll(catalogs, c => c.Id) : Array.Empty<Guid>();
		}

		/// <summary>
		/// Loads catalogs with an empty audience filter.
		/// </summary>
		internal static CatalogInfo[] GetCatalogs()
		{
			return GetCatalogs(new CatalogAudienceFilters());
		}

		/// <summary>
		/// Loads the catalogs that match the audience filter and have an active currency, ordered
		/// by Ranking ascending. Null columns become an empty id or string, and a null Ranking
		/// becomes -1.
		/// </summary>
		private static CatalogInfo[] GetCatalogs(CatalogAudienceFilters catalogFilters)
		{
			var request = new FragmentRequestBase(PortalConsts.SpsPortfolioClassBaseId, ColumnSelectOption.IncludeListedInDefaultColumns, @"	ID, Name, ObjectID, Ranking,
	Currency.CurrencyCode AS CurrencyCode,
	Currency.CurrencySymbol AS CurrencySymbol")
			{
				Where = string.Join(" AND ", new[]
				{
					CatalogExpressions.GetPortfolioAudienceWhereClause(catalogFilters.UserId, catalogFilters.LocationId, catalogFilters.OrgUnitId, catalogFilters.RoleId, false),
					GetCatalogCurrencyExpression()
				})
			};
			request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "Ranking", "ASC" }));
			request.SuppressRecompile = Valnonex.BizLogic.Common.Utility.DataLayerHelper.UseSuppressRecompile();
			request.Load();

			CatalogInfo[] results =
				request.DataSet.Tables[0].Rows.Cast<DataRow>()
					.Select(row => new CatalogInfo
					{
						Id = row.Field<Guid?>("ID") ?? Guid.Empty,
						Name = row.Field<string>("Name") ?? string.Empty,
						CatalogID = row.Field<string>("ObjectID") ?? string.Empty,
						Ranking = row.Field<int?>("Ranking") ?? -1,
						CurrencyCode = row.Field<string>("CurrencyCode") ?? string.Empty,
						CurrencySymbol = row.Field<string>("CurrencySymbol") ?? string.Empty
					})
					.ToArray();
			return results;
		}

		/// <summary>
		/// Adjust Service Data searching through the portfolio's Catalog Item collection for matching service.
		/// </summary>
		/// <param name="serviceData">Service Data - object to be adjusted.</param>
		/// <param name="allowedCatalogs">List of allowed catalogs to be search, if parent service is specified list is ignored.</param>
		/// <param name="parentServiceData">Service Data of a parent combined service to be used as source of portfolio item specification for service that is part of a combined service.</param>
		/// <param name="skipCatalogItemVisibilityCheck">Search should only choose visible items, this flag overrides this behaviour.</param>
		/// <param name="skipServiceGroup">Skip search by service group.</param>
		/// <param name="targetCurrencyCode">Currency code of the price to be set.</param>
		/// <returns></returns>
		public bool AdjustServicePrices(IServicePriceData serviceData, Guid[] allowedCatalogs, IServicePriceData parentServiceData = null, bool skipCatalogItemVisibilityCheck = false, bool skipServiceGroup = false, string targetCurrencyCode = null)
		{
			bool result = false;
			if (serviceData == null)
			{
				return result;
			}

			// The service group narrows the match only for combined-service elements, and only
			// when it is not skipped.
			Guid serviceGroupId = Guid.Empty;
			if (serviceData is CombinedServiceInfo combinedService && !skipServiceGroup)
			{
				serviceGroupId = combinedService.ServiceGroupId;
			}
			// Picks the allowed catalog with the smallest Ranking that contains a matching item,
			// then that item.
			var serviceCatalogItem = GetCatalogPortfolioItem(serviceData.GetId(), allowedCatalogs, parentServiceData, skipCatalogItemVisibilityCheck, out CatalogPortfolioInfo suitableCatalog, serviceGroupId);
			if (serviceCatalogItem != null)
			{
				// The catalog is assigned only on a match. The unmatched branch below may take the
				// parent's catalog instead.
				serviceData.Catalog = ConvertCatalogPortfolioToCatalogInfo(suitableCatalog, serviceCatalogItem);
			}

			if (serviceCatalogItem != null)
			{
				if (serviceCatalogItem.CustomPrice)
				{
					// A standalone service takes every price field straight from its custom-priced
					// catalog item.
					if (parentServiceData == null)
					{
						CopyPricesFromCatalogItemToSingleService(serviceData, serviceCatalogItem);
						serviceData.PriceCC = GetCurrencyCode(serviceData);
					}
					else
					{
						// As part of a combined service, the item's set settings decide the price
						// type and the in-set charge.
						serviceData.PriceType = serviceCatalogItem.PaymentInSet;
						serviceData.ChargeInSet = serviceCatalogItem.ChargeInSet;
						if (serviceData.PriceType == ServicePriceType.Included)
						{
							serviceData.Price = decimal.Zero;
							serviceData.PaymentMethod = PaymentMethod.Included;
							serviceData.PaymentMethodDisplayString = GetPaymentMethodString(serviceData.PaymentMethod);
							serviceData.PaymentCycle = PaymentCycle.None;
							serviceData.PaymentCycleDisplayString = GetPaymentCycleString(serviceData.PaymentCycle);
						}

						if (serviceData.PriceType == ServicePriceType.Additional || serviceData.PriceType == ServicePriceType.AdditionalOnce)
						{
							// For Additional and AdditionalOnce, the service's own top-level item
							// in the chosen catalog is looked up with visibility skipped. A custom
							// price there is copied; otherwise the base price is converted into
							// the target or catalog currency.
							var serviceCatalogItemFromSpecificCatalog = GetCatalogPortfolioItem(
								serviceData.GetId(), new[] { serviceData.Catalog.Id }, null, true, out _, Guid.Empty);

							if (serviceCatalogItemFromSpecificCatalog?.CustomPrice == true)
							{
								CopyPricesFromCatalogItemToSingleService(serviceData, serviceCatalogItemFromSpecificCatalog);
								serviceData.PriceCC = GetCurrencyCode(serviceData);
							}
							else
							{
								ConvertServicePrice(serviceData, targetCurrencyCode ?? serviceData.Catalog.CurrencyCode, serviceData.PriceCC);
							}
						}
					}

					// Any custom-priced match clears the three additional-service references on
					// this price data.
					serviceData.AdditionalInstallationService = null;
					serviceData.AdditionalUninstallationService = null;
					serviceData.AdditionalRepairService = null;
				}
				else
				{
					// A matched item without a custom price keeps the base price, converted from
					// PriceCC into the target currency or, when none is given, the catalog
					// currency.
					ConvertServicePrice(serviceData, targetCurrencyCode ?? serviceData.Catalog.CurrencyCode, serviceData.PriceCC);
				}

				result = true;
				serviceData.PriceAdjusted = true;
			}
			else
			{
				// With no matching item, an Included child inherits the parent's catalog, and an
				// explicit target currency still converts the base price.
				if (parentServiceData != null && serviceData.PriceType == ServicePriceType.Included)
				{
					serviceData.Catalog = parentServiceData.Catalog;
					result = true;
					serviceData.PriceAdjusted = true;
				}

				if (targetCurrencyCode != null)
				{
					ConvertServicePrice(serviceData, targetCurrencyCode, serviceData.PriceCC);
					result = true;
					serviceData.PriceAdjusted = true;
				}
			}
			// Ensures the price currency is set, using the catalog currency or else the default
			// currency.
			if (serviceData.PriceCC == null)
			{
				serviceData.PriceCC = GetCurrencyCode(serviceData);
			}

			return result;
		}

		/// <summary>
		/// Copies the amounts and payment terms from a catalog item. Each charge type is derived
		/// from its amount: a value above zero means a flat fee and zero means not available. For
		/// example, an installation charge of 0 yields NotAvailable. Nothing happens if either
		/// argument is null.
		/// </summary>
		private static void CopyPricesFromCatalogItemToSingleService(IServicePriceData serviceData, CatalogPortfolioItemInfo serviceCatalogItem)
		{
			if (serviceData != null && serviceCatalogItem != null)
			{
				serviceData.Price = serviceCatalogItem.Amount;
				serviceData.PaymentMethod = serviceCatalogItem.PaymentMethod;
				serviceData.PaymentMethodDisplayString = GetPaymentMethodString(serviceData.PaymentMethod);
				serviceData.PaymentCycle = serviceCatalogItem.PaymentCycle;
				serviceData.PaymentCycleDisplayString = GetPaymentCycleString(serviceData.PaymentCycle);
				serviceData.AdditionalInstallationCharge = serviceCatalogItem.InstallationCharge;
				serviceData.InstallationChargeType = serviceCatalogItem.InstallationCharge > decimal.Zero
					? InstallationCharge.WithFlatFee
					: InstallationCharge.NotAvailable;
				serviceData.AdditionalUninstallationCharge = serviceCatalogItem.UnInstallationCharge;
				serviceData.UninstallationChargeType = serviceCatalogItem.UnInstallationCharge > decimal.Zero
					? InstallationCharge.WithFlatFee
					: InstallationCharge.NotAvailable;
				serviceData.AdditionalRepairCharge = serviceCatalogItem.RepairCharge;
				serviceData.RepairChargeType = serviceCatalogItem.RepairCharge > decimal.Zero
					? InstallationCharge.WithFlatFee
					: InstallationCharge.NotAvailable;
			}
		}

		/// <summary>
		/// Convert the price of the Service to the target currency,
		/// modifying the source Service object so it returns the same to the caller code with new currency set.
		/// </summary>
		/// <param name="service">The <see cref="IServicePriceData"/> object to be converted.</param>
		/// <param name="targetCurrencyCode">The target currency the price should be converted to. If not specified the actual currency of the catalog that the service is selected from will be used.</param>
		/// <param name="sourceCurrencyCode">The source currency to be converted. If it is not set the default application currency is used.</param>
		public void ConvertServicePrice(IServicePriceData service, string targetCurrencyCode, string sourceCurrencyCode = null)
		{
			// A null service or an empty target currency leaves the service unchanged.
			if (service == null || string.IsNullOrEmpty(targetCurrencyCode))
				return;


			if (string.IsNullOrEmpty(sourceCurrencyCode))
			{
				sourceCurrencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
			}

			var exchangeRateInfo = CurrencyHelper.GetCurrencyRate(targetCurrencyCode, sourceCurrencyCode);
			var rate = exchangeRateInfo.Rate;

			// A rate of exactly one skips the multiplications. PriceCC is still set to the target.
			if (rate != decimal.One)
			{
				service.Price *= rate;
				service.ChargeInSet *= rate;
				service.AdditionalInstallationCharge *= rate;
				service.AdditionalUninstallationCharge *= rate;
				service.AdditionalRepairCharge *= rate;
			}

			service.PriceCC = targetCurrencyCode;
		}

		/// <summary>
		/// Returns one page of services visible to the given audience. The search request carries
		/// only paging, so no category, text or ordering is applied.
		/// </summary>
		public ServiceData[] GetServicesPreview(ServicesPreviewInfo previewInfo)
		{
			var catalogs =
				GetCatalogs(new CatalogAudienceFilters
				{
					UserId = previewInfo.UserId,
					RoleId = previewInfo.RoleId,
					LocationId = previewInfo.LocationId,
					OrgUnitId = previewInfo.OrgUnitId
				});
			var searchRequest = new ServicesSearchRequest() { PageIndex = previewInfo.PageIndex, PageSize = previewInfo.PageSize };
			ServicesSearchResponse result = GetServices(searchRequest, Array.ConvertAll(catalogs, cat => cat.Id));
			return result.Services;
		}

		/// <summary>
		/// Get the service restriction expression for restricting services only to these that belong to service catalogs 
		/// </summary>
		/// <param name="allowedCatalogs">the catalog ids that a user is allowed to choose</param>
		/// <param name="selectedCatalog">selected catalog id if a user has explicitly choosen one from the possible or default one (current or first allowed)</param>
		/// <param name="catalogSelectionMode">value of the <see cref="PortfolioSelectionMode"/> that determines whether user can choose or switch between different catalogs</param>
		/// <returns>Where expression that can be used in fragment requests</returns>
		public static string GetServicesBasicWhereExpression(Guid[] allowedCatalogs, Guid selectedCatalog, int catalogSelectionMode)
		{
			return CatalogExpressions.GetServicesBasicWhereExpression(allowedCatalogs, selectedCatalog, catalogSelectionMode);
		}

		/// <summary>
		/// Loads one catalog by fragment id or, when idIsObjectId is true, by object id. It returns
		/// null when no row is found and uses -1 when Ranking is null.
		/// </summary>
		public CatalogInfo GetCatalog(Guid id, bool idIsObjectId = false)
		{
			var table = FragmentRequestBase.SimpleLoad(
				PortalConsts.SpsPortfolioClassBaseId,
				"ID, Name, ObjectID, Ranking, Currency.CurrencyCode AS CurrencyCode, Currency.CurrencySymbol AS CurrencySymbol",
				idIsObjectId ? $"[Expression-ObjectId] = '{id}'" : $"[Id] = '{id}'");

			if (table.Rows.Count <= 0)
			{
				return null;
			}

			var requestRow = table.Rows[0];
			CatalogInfo result = new CatalogInfo
			{
				Id = requestRow.Field<Guid>("ID"),
				CatalogID = requestRow.Field<string>("ObjectID"),
				Name = requestRow.Field<string>("Name"),
				Ranking = requestRow.Field<int?>("Ranking") ?? -1,
				CurrencyCode = requestRow.Field<string>("CurrencyCode"),
				CurrencySymbol = requestRow.Field<string>("CurrencySymbol")
			};

			return result;
		}

		/// <summary>
		/// Returns the catalogs a search may use. A null request gives an empty list; otherwise the
		/// requesting users are used, or the current user when none are given. An explicit
		/// CatalogId replaces the user's catalogs. In Multiple selection mode, an explicit catalog
		/// the users do not have yields an empty list. The mode here comes only from global
		/// configuration.
		/// </summary>
		private Guid[] GetServicesCatalogsAllowedForUser(ServicesSearchRequest request)
		{
			if (request == null)
			{
				return Array.Empty<Guid>();
			}

			var catalogSelectionMode = (PortfolioSelectionMode)GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowPortfolioSelection;
			var userIDs = !(request.UserIDs == null || request.UserIDs.Length == 0) ? request.UserIDs : new[] { SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID };
			var catalogsAllowedForUser = GetUserCatalogIDs(userIDs);

			var catalogsAllowedForUserAndSelected = request.CatalogId != Guid.Empty ? new[] { request.CatalogId } : catalogsAllowedForUser;

			//If catalog is selectable and was requested to be shown, but in the list of user defined catalogs it's ignored
			if (request.CatalogId != Guid.Empty && catalogSelectionMode == PortfolioSelectionMode.Multiple && !catalogsAllowedForUser.Contains(request.CatalogId))
			{
				//return meaningless value which will cause to empty result
				catalogsAllowedForUserAndSelected = Array.Empty<Guid>();
			}

			return catalogsAllowedForUserAndSelected;
		}

		/// <summary>
		/// Joins the search conditions with AND: catalog restriction unless ignored, category
		/// including subcategories, text search, and the caller's own expression in parentheses. A
		/// null or empty catalog list is recomputed from the request, and no parts give an empty
		/// string.
		/// </summary>
		public string GetServicesWhereExpression(ServicesSearchRequest request, Guid[] catalogsAllowedForUser = null)
		{
			var where_parts = new List<string>();
			if (catalogsAllowedForUser == null || catalogsAllowedForUser.Length == 0)
			{
				catalogsAllowedForUser = GetServicesCatalogsAllowedForUser(request);
			}

			if (!request.IgnoreRestrictions)
			{
				where_parts.Add(GetServicesBasicWhereExpression(catalogsAllowedForUser, request.CatalogId, request.CatalogSelectionMode));
			}
			if (request.CategoryId != Guid.Empty)
			{
				// Recursive(Parent) lets a service in any subcategory of the chosen category
				// match.
				where_parts.Add(string.Format("Categories.Recursive(Parent).ID = '{0}'", request.CategoryId));
			}
			if (!string.IsNullOrEmpty(request.SearchCriteria))
			{
				where_parts.Add(CatalogExpressions.GetServicesSearchExpression(request.SearchCriteria) ?? "");
			}
			if (!string.IsNullOrEmpty(request.WhereExpression))
			{
				where_parts.Add("(" + request.WhereExpression + ")");
			}

			return string.Join(" AND ", where_parts.ToArray());
		}
		
		/// <summary>
		/// Runs one search page. It fetches PageSize + 1 rows to find out whether a next page
		/// exists, removes the extra row, and queries the total count only in that case. For
		/// example, with PageSize 10 and PageIndex 2 it skips 20 and takes 11. Eleven rows mean a
		/// next page and a counted total, while seven rows give a total of 27.
		/// </summary>
		private ServicesSearchResponse GetServices(ServicesSearchRequest request, Guid[] catalogsAllowedForUser)
		{
			ServicesSearchResponse response = new ServicesSearchResponse();

			FragmentRequestBase fr;
			string columns = GetServicesColumnsList(request.UserIDs);
			// Without an order the results sort by portal name, ascending.
			var orderby = string.IsNullOrEmpty(request.OrderBy) ? "SSPName, ASC" : request.OrderBy;
			if (request.SortByRelevance)
			{
				// The search relevance sorts DESC only when the caller's order names
				// RelevanceIndex and contains "asc"; otherwise it sorts ASC. The catalog relevance
				// always takes the opposite direction. With the default order, catalog relevance
				// sorts DESC and search relevance ASC.
				var searchCriteriaOrder = orderby.ToLower().Contains(_searchCriteriaRelevanceAttribute.ToLower() ?? "") &&
										  orderby.ToLower().Contains("asc")
				? "DESC"
				: "ASC";
				var catalogsOrder = searchCriteriaOrder.ToLower().Contains("desc") ? "ASC" : "DESC";
				// index columns has to be sorted descending so greater values mean greater priority
				orderby = $@"{_catalogRelevanceAttribute}, {catalogsOrder}, {_searchCriteriaRelevanceAttribute}, {searchCriteriaOrder},SSPNAME, ASC";
				// The two relevance columns are added only in this mode, because the order above
				// refers to them.
				columns += ", " + GetSearchCriteriaRelevanceColumn(request.SearchCriteria);
				columns += ", " + GetCatalogRelevanceColumn(catalogsAllowedForUser);
			}

			// The order string alternates column and direction tokens, which are trimmed, and an
			// empty result becomes null.
			string[] orderarr = orderby.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < orderarr.Length; ++i)
			{
				orderarr[i] = orderarr[i].Trim();
			}
			if (orderarr.Length == 0)
			{
				orderarr = null;
			}
			// Paging is used only with a positive page size and a non-negative index. Otherwise
			// all rows are loaded with the order set through an extension.
			if (request.PageSize > 0 && request.PageIndex >= 0)
			{
				fr = new FragmentRequestBase(PortalConsts.ServiceClassBaseID, ColumnSelectOption.IncludeListedInDefaultColumns, columns, request.PageSize + 1, request.PageSize * request.PageIndex, orderarr);
			}
			else
			{
				fr = new FragmentRequestBase(PortalConsts.ServiceClassBaseID, ColumnSelectOption.IncludeListedInDefaultColumns, columns);
				fr.AddExtension(new FragmentRequestExtensionOrdered(0, 0, orderarr));
			}

			fr.Where = GetServicesWhereExpression(request, catalogsAllowedForUser);
			// Maps each row and prices it against the allowed catalogs.
			var services = GetServices(fr, catalogsAllowedForUser);
			var nextPageExists = request.PageSize > 0 && request.PageIndex >= 0 && services.Count > request.PageSize;
			var totalCount = nextPageExists
				? talnerex.Portal.Common.Utility.DataLayerHelper.GetTotalCount(PortalConsts.ServiceClassBaseID, fr.Where) // *we use SVCService instead of SPSCommonClassBase due to an issue in DataEngine: 
																						   // sometimes it breaks the query after the group by when it's not top-level class
				: services.Count + (request.PageSize * request.PageIndex);

			response.TotalCount = totalCount;
			response.NextPageExists = nextPageExists;
			if (response.NextPageExists)
			{
				services.RemoveAt(request.PageSize);
			}
			// Combined services get their totals recomputed from their mandatory children before
			// the array is built.
			InitCombinedServices(services, catalogsAllowedForUser);
			response.AllowedCatalogs = catalogsAllowedForUser;
			response.Services = services.ToArray();

			return response;
		}

		/// <summary>
		/// Returns the smallest Ranking among the user's catalogs that contain the service, or 1000
		/// when none does.
		/// </summary>
		private static string GetCatalogRelevanceColumn(Guid[] userCatalogs)
		{
			return $"SubQuery(SPSPortfolioClassBase as cat, ISNULL(MIN(cat.Ranking), 1000), cat.T(SVCPortfolioClassServiceItem).Service = base.Id AND {AsqlHelper.BuildInCondition("cat.ID", userCatalogs)}) as {_catalogRelevanceAttribute}";
		}

		/// <summary>
		/// Sums the priority weights of the fields that contain the text: name, description and
		/// tags, each falling back to its base column where one exists. Single quotes are doubled
		/// before the text is embedded. For example, a match in name and tags scores Name + Tags. A
		/// blank criterion scores 0.
		/// </summary>
		private static string GetSearchCriteriaRelevanceColumn(string searchCriteria)
		{
			var criteria = searchCriteria?.Replace("'", "''");
			return string.IsNullOrWhiteSpace(searchCriteria)
				? "0 as RelevanceIndex"
				: $@"(CASE WHEN ISNULL(SSPName, Name) LIKE '%{criteria}%' THEN {(int)CatalogExpressions.SearchAttributesPriority.Name:G} ELSE 0 END +
					CASE WHEN ISNULL(SSPDescription, Description) LIKE '%{criteria}%' THEN {(int)CatalogExpressions.SearchAttributesPriority.Description:G} ELSE 0 END +
					CASE WHEN Tags LIKE '%{criteria}%' THEN {(int)CatalogExpressions.SearchAttributesPriority.Tags:G} ELSE 0 END) as {_searchCriteriaRelevanceAttribute}";
		}

		/// <summary>
		/// Recomputes totals for the non-plain services on the page. It skips the work when there
		/// are none or when no catalog is allowed, and loads only base data without uninstallation
		/// data.
		/// </summary>
		private void InitCombinedServices(List<ServiceData> services, Guid[] catalogsAllowedForUser)
		{
			var combinedServicesId =
				services
					.Where(s => s.TypeId != PortalConsts.ServiceTypeID)
					.Select(s => s.Id)
					.ToArray();
			if (combinedServicesId.Any() && catalogsAllowedForUser.Any())
			{
				//load combinedServices information
				var combinedServiceLoader = new CombinedServiceBuilder(catalogsAllowedForUser, null)
				{
					SkipLoadingUninstallServiceData = true,
					LoadServicesDataOptions = new CombinedServiceBuilderServiceInfoLoadOptions { LoadBaseData = true }
				};
				var combinedServices = combinedServiceLoader.GetCombinedServicesInfoById(combinedServicesId);
				RecalculatePriceForCombinedServices(services, combinedServices);
			}
		}

		/// <summary>
		/// Replaces each combined service's price with its computed total. The distinct group and
		/// service ids of the mandatory children are gathered, and the children with a price above
		/// zero are counted. Services without a matching combined entry, or not combined, keep
		/// their row prices. Nothing is done for a null or empty input.
		/// </summary>
		private void RecalculatePriceForCombinedServices(List<ServiceData> services, CombinedServiceInfo[] combinedServices)
		{
			if (combinedServices == null || combinedServices.Length <= 0)
			{
				return;
			}
			foreach (var service in services)
			{
				// The original method is captured before any change, because the switch below
				// depends on it.
				PaymentMethod paymentMethod = service.PaymentMethod;
				var combinedService = combinedServices.FirstOrDefault(s => s.ID == service.Id);
				if (combinedService?.IsCombinedService != true)
				{
					continue;
				}

				List<Guid> groupsId = new List<Guid>();
				List<Guid> servicesId = new List<Guid>();
				Dictionary<Guid, ServiceInfo> collectedServices = new Dictionary<Guid, ServiceInfo>();

				// A fresh registry per service keeps children of different combined services
				// apart.
				var childElements = CombinedServiceBuilder.ConvertServiceElements(combinedService.ChildElements, collectedServices, true);
				var mandatoryServices = CombinedServiceHelper.GetCombinedServicesMandatoryServices(childElements);
				int mandatoryServicesWithPriceCount = 0;
				mandatoryServices.ToList().ForEach(s =>
				{
					if (s.ServiceGroupId != Guid.Empty && !groupsId.Contains(s.ServiceGroupId))
					{
						groupsId.Add(s.ServiceGroupId);
					}

					if (s.ID != Guid.Empty && !servicesId.Contains(s.ID))
					{
						servicesId.Add(s.ID);
					}

					if (s.Price > decimal.Zero)
					{
						mandatoryServicesWithPriceCount++;
					}
				});
				// A combined service without a catalog passes an empty currency code.
				var combinedServiceCosts = CombinedServiceCosts.CalculateCombinedServiceTotal(combinedService, combinedService.Catalog != null ? combinedService.Catalog.CurrencyCode : "", servicesId.ToArray(), groupsId.ToArray());
				service.ServicesWithPriceCount = mandatoryServicesWithPriceCount;
				service.Price = combinedServiceCosts.Total;
				InitFlagServiceRequiredInfoForOrderingAndRequireConfiguration(service, childElements);
				switch (paymentMethod)
				{
					// An Included combined service becomes Recurring with a full-month cycle when
					// it has recurring costs in one year, and otherwise Onetime when its total is
					// above zero.
					case PaymentMethod.Included:
						if (combinedServiceCosts.TotalRecurringCostsInOneYear > decimal.Zero)
						{
							service.PaymentMethod = PaymentMethod.Recurring;
							service.PaymentCycle = PaymentCycle.FullMonth;
						}
						else if (combinedServiceCosts.Total > decimal.Zero)
						{
							service.PaymentMethod = PaymentMethod.Onetime;
						}
						break;
				}
                // A zero total always ends as Included, whatever the original method was.
                if (combinedServiceCosts.Total == decimal.Zero)
                {
                    service.PaymentMethod = PaymentMethod.Included;
                }

                service.PaymentMethodDisplayString = PickupHelper.GetDisplayString("SVCServicePickupPaymentMethod", (int)service.PaymentMethod);
				service.PaymentCycleDisplayString = PickupHelper.GetDisplayString("SVCServicePickupPaymentCycle", (int)service.PaymentCycle);
				// A positive installation total shows as a flat fee with that amount.
				if (combinedServiceCosts.TotalInstallationCosts > decimal.Zero)
				{
					service.InstallationChargeType = InstallationCharge.WithFlatFee;
					service.AdditionalInstallationCharge = combinedServiceCosts.TotalInstallationCosts;
				}
				service.SetPaymentLabel(
					Valnonex.Resources.GRM.GetString(typeof(Portfolio),"TotalRecurringCostsInOneYear"),
					Valnonex.Resources.GRM.GetString(typeof(Portfolio),"TotalPurchaseAndOneTimeCosts"),
					Valnonex.Resources.GRM.GetString(typeof(Portfolio),"TotalInstallationCosts"),
					combinedServiceCosts.TotalRecurringCostsInOneYear,
					combinedServiceCosts.TotalPurchaseAndOneTimeCosts,
					combinedServiceCosts.TotalInstallationCosts
					);
			}
		}

		#endregion

		#region Method imps

		/// <summary>
		/// Decides whether a catalog item matches a service. The item's service must equal the id.
		/// Without a parent, the item must be top-level and visible, unless visibility is skipped.
		/// With a parent, the item's parent must be an item of the same catalog for the parent
		/// service, and visibility is not checked. An empty service id never matches.
		/// </summary>
		private static bool FindCatalogItems(CatalogPortfolioInfo catalog, CatalogPortfolioItemInfo catalogItem, Guid service, Guid parentService, bool skipVisibilityCheck)
		{
			var hasParentService = parentService != Guid.Empty;
			var catalogItemParent = hasParentService ? catalog.Items.Find(ci => ci.Id == catalogItem.Parent && ci.Service == parentService) : null;
			var isVisible = skipVisibilityCheck || catalogItem.Visible;
			return service != Guid.Empty &&
				   catalogItem.Service == service &&
				   (!hasParentService && catalogItem.Parent == Guid.Empty && isVisible ||
					hasParentService && catalogItemParent != null && catalogItemParent.Id == catalogItem.Parent);
		}

		/// <summary>
		/// Same rule as FindCatalogItems, with the extra requirement that the item's service group
		/// equals the given group.
		/// </summary>
		private static bool FindCatalogItemsByGroup(CatalogPortfolioInfo catalog, CatalogPortfolioItemInfo catalogItem, Guid service, Guid parentService, bool skipVisibilityCheck, Guid serviceGroup)
		{
			var hasParentService = parentService != Guid.Empty;
			var catalogItemParent = hasParentService ? catalog.Items.Find(ci => ci.Id == catalogItem.Parent && ci.Service == parentService) : null;
			var isVisible = skipVisibilityCheck || catalogItem.Visible;
			return service != Guid.Empty &&
				   catalogItem.Service == service &&
				   catalogItem.ServiceGroup == serviceGroup &&
				   (!hasParentService && catalogItem.Parent == Guid.Empty && isVisible ||
					hasParentService && catalogItemParent != null && catalogItemParent.Id == catalogItem.Parent);
		}

		/// <summary>
		/// A null array contains nothing.
		/// </summary>
		private static bool ArrayContains<T>(T[] array, T element)
		{
			return array != null && Array.IndexOf(array, element) >= 0;
		}

		/// <summary>
		/// Returns the cached catalogs that hold a matching item for the service, are in allowed,
		/// and equal the parent's catalog when the parent has one; the result is ordered by Ranking
		/// ascending. The query is lazy, so each enumeration reads the catalog cache again. An
		/// empty service id gives an empty list.
		/// </summary>
		private IEnumerable<CatalogPortfolioInfo> GetCatalogsRelatedToService(Guid serviceId, Guid[] allowedCatalogs, IServicePriceData parentServiceData, bool skipVisibilityCheck)
		{
			Guid parentServiceId = parentServiceData?.GetId() ?? Guid.Empty;
			// found in all accessible catalogs looking by the given service id, then taking the first with its catalog item
			return serviceId != Guid.Empty
				? CatalogsWithCatalogItems.Where(
					c => c.Items.FindAll(itm => itm.Service == serviceId).Exists(ci => FindCatalogItems(c, ci, serviceId, parentServiceId, skipVisibilityCheck)))
							.Where(c => ArrayContains(allowedCatalogs, c.Id) && (parentServiceData?.Catalog == null || c.Id == parentServiceData.Catalog.Id))
							.OrderBy(c => c.Ranking)
				: new List<CatalogPortfolioInfo>();
		}

		/// <summary>
		/// Takes the first catalog from GetCatalogsRelatedToService as suitableCatalog and returns
		/// its matching item. That catalog is chosen by the group-agnostic match, and the group is
		/// checked only within it, so a group mismatch there yields null even if another catalog
		/// would match. No catalog gives null for both.
		/// </summary>
		public CatalogPortfolioItemInfo GetCatalogPortfolioItem(Guid serviceId, Guid[] allowedCatalogs, IServicePriceData parentServiceData, bool skipVisibilityCheck, out CatalogPortfolioInfo suitableCatalog, Guid serviceGroupId)
		{
			Guid parentServiceId = parentServiceData?.GetId() ?? Guid.Empty;
			var catalogAccessible = GetCatalogsRelatedToService(serviceId, allowedCatalogs, parentServiceData, skipVisibilityCheck);

			// take the first found with its catalog item
			suitableCatalog = catalogAccessible.FirstOrDefault();
			var catalog = suitableCatalog;

			return catalog != null
				? serviceGroupId.Equals(Guid.Empty)
					? catalog.Items.FindAll(ci => serviceId != Guid.Empty && ci.Service == serviceId).Find(ci => FindCatalogItems(catalog, ci, serviceId, parentServiceId, skipVisibilityCheck))
					: catalog.Items.FindAll(ci => serviceId != Guid.Empty && ci.Service == serviceId).Find(ci => FindCatalogItemsByGroup(catalog, ci, serviceId, parentServiceId, skipVisibilityCheck, serviceGroupId))
				: null;
		}

		/// <summary>
		/// Returns the currency condition without an alias, for queries whose base is the catalog
		/// item itself.
		/// </summary>
		private static string GetCatalogCurrencyExpression()
		{
			return GetCatalogCurrencyExpression("");
		}

		/// <summary>
		/// Requires the catalog's currency to be set and active. A non-empty alias is prefixed with
		/// a dot. For example, "portArt" gives "(portArt.T(SpsPortfolioClassBase).Currency IS NOT
		/// NULL AND portArt.T(SpsPortfolioClassBase).Currency.IsActive = 1)".
		/// </summary>
		private static string GetCatalogCurrencyExpression(string catalogItemAlias)
		{
			return $"({(!string.IsNullOrEmpty(catalogItemAlias) ? catalogItemAlias + "." : "")}T(SpsPortfolioClassBase).Currency IS NOT NULL AND {(!string.IsNullOrEmpty(catalogItemAlias) ? catalogItemAlias + "." : "")}T(SpsPortfolioClassBase).Currency.IsActive = 1)";
		}

		/// <summary>
		/// Loads every catalog item whose catalog has an active currency and groups the items by
		/// catalog id. Catalog fields and currency come from the first row of each catalog, and an
		/// item id seen twice is kept once. Missing values get defaults: a visible item, no custom
		/// price, Included payment and set type. The catalogs are returned by Ranking descending;
		/// callers reorder them.
		/// </summary>
		private static CatalogPortfolioInfo[] GetAllCatalogsInfo()
		{
			var catalogs = new Dictionary<Guid, CatalogPortfolioInfo>();

			FragmentRequestBase request;
			// The load and the row mapping run inside this security context, which is disposed
			// afterwards.
			using (new SpsBizLogicSecurityContext())
			{
				request = new FragmentRequestBase(
					"SVCPortfolioClassServiceItem",
					ColumnSelectOption.IncludeListedInDefaultColumns,
					@"ID, Service, Parent, Amount, ChargeInSet, CustomPrice, InstallationCharge, UninstallationCharge, RepairCharge, PaymentCycle, PaymentMethod, PaymentInSet, Visible, T(SpsPortfolioClassBase).Id as CatalogId, T(SpsPortfolioClassBase).Name as CatalogName, T(SpsPortfolioClassBase).Currency.CurrencyCode as CurrencyCode, T(SpsPortfolioClassBase).Ranking as CatalogRanking, ServiceGroup as ServiceGroup ")
				{ Where = GetCatalogCurrencyExpression() };
				request.Load();

				foreach (DataRow row in request.DataSet.Tables[0].Rows)
				{
					var catalogId = ConvertHelper.ParseGuid(row["CatalogId"], Guid.Empty);
					var catalogItemId = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);

					if (!catalogs.ContainsKey(catalogId))
					{
						CatalogPortfolioInfo catInfo = new CatalogPortfolioInfo
						{
							Id = catalogId,
							Ranking = ConvertHelper.ParseInt(row["CatalogRanking"], 0),
							Currency = CurrencyHelper.GetActiveCurrencyByCode(row["CurrencyCode"]
								.ToString()),
							Name = ConvertHelper.ParseString(row["CatalogName"], "")
						};
						catalogs[catalogId] = catInfo;
					}

					var catalog = catalogs[catalogId];

					var catalogItem = catalog.Items.Find(ci => ci.Id == catalogItemId);
					if (catalogItem == null)
					{
						CatalogPortfolioItemInfo catItemInfo = new CatalogPortfolioItemInfo
						{
							Id = catalogItemId,
							Service = ConvertHelper.ParseGuid(row["Service"], Guid.Empty),
							Parent = ConvertHelper.ParseGuid(row["Parent"], Guid.Empty),
							Amount = ConvertHelper.ParseDecimal(row["Amount"], decimal.Zero),
							ChargeInSet = ConvertHelper.ParseDecimal(row["ChargeInSet"], decimal.Zero),
							Visible = ConvertHelper.ParseBool(row["Visible"], true),
							CustomPrice = ConvertHelper.ParseBool(row["CustomPrice"], false),
							InstallationCharge = ConvertHelper.ParseDecimal(row["InstallationCharge"], decimal.Zero),
							UnInstallationCharge = ConvertHelper.ParseDecimal(row["UnInstallationCharge"], decimal.Zero),
							RepairCharge = ConvertHelper.ParseDecimal(row["RepairCharge"], decimal.Zero),
							PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(row["PaymentCycle"], (int)PaymentCycle.None),
							PaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(row["PaymentMethod"], (int)PaymentMethod.Included),
							PaymentInSet = (ServicePriceType)ConvertHelper.ParseInt(row["PaymentInSet"], (int)ServicePriceType.Included),
							ServiceGroup = ConvertHelper.ParseGuid(row["ServiceGroup"], Guid.Empty)
						};
						catalog.Items.Add(catItemInfo);
					}
				}
			}

			return catalogs.Values.OrderByDescending(c => c.Ranking).ToArray();
		}

		/// <summary>
		/// Reads the display string of a payment method from its pickup list.
		/// </summary>
		private static string GetPaymentMethodString(PaymentMethod paymentMethod)
		{
			return PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentMethod", "DisplayString", "Value", (int)paymentMethod);
		}

		/// <summary>
		/// Reads the display string of a payment cycle from its pickup list.
		/// </summary>
		private static string GetPaymentCycleString(PaymentCycle paymentCycle)
		{
			return PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentCycle", "DisplayString", "Value", (int)paymentCycle);
		}

		/// <summary>
		/// Copies a catalog into a CatalogInfo and takes IsCustomPrice from the matched item. A
		/// catalog without currency falls back to the default currency's code, symbol and id. A
		/// null catalog yields null. When a catalog is given, item must not be null.
		/// </summary>
		public CatalogInfo ConvertCatalogPortfolioToCatalogInfo(CatalogPortfolioInfo catalogPortfolio, CatalogPortfolioItemInfo item)
		{
			CatalogInfo catalog = null;
			if (catalogPortfolio != null)
			{
				catalog = new CatalogInfo
				{
					Id = catalogPortfolio.Id,
					Name = catalogPortfolio.Name,
					Ranking = catalogPortfolio.Ranking,
					CurrencyCode = catalogPortfolio.Currency == null ? CurrencyHelper.DefaultCurrency.CurrencyCode : catalogPortfolio.Currency.CurrencyCode,
					CurrencySymbol = catalogPortfolio.Currency == null ? CurrencyHelper.DefaultCurrency.CurrencySymbol : catalogPortfolio.Currency.CurrencySymbol,
					IsCustomPrice = item.CustomPrice,
					CurrencyID = catalogPortfolio.Currency?.ID ?? CurrencyHelper.DefaultCurrency.ID
				};
			}
			return catalog;
		}

		/// <summary>
		/// Builds the search column list: base and target columns, required-service flag and price
		/// columns always, and rating columns only when order rating is enabled.
		/// </summary>
		private static string GetServicesColumnsList(Guid[] userIds)
		{
			var columns = new List<string>(new[]
				{
					@"ID, [Expression-ObjectId] as ObjectId, ISNULL(SSPName, Name) as SSPName, SSPIconPath, SSPImagePath, ArticleID, SSPDescription, SSPDescriptionHTML, T(SPSCommonClassBase).State as ServiceState, 
					SSPFormTypeId, InstanceTypeId, ProvisioningProcess, InstallationCharge,
					TargetType, TargetType.DisplayString as TargetTypeDisplayString, AllowIdenticalInstances, CreateMultipleBookings, OneFromOptionalRequired, ServiceFormMode,
					UsedInTypeSPSArticleTypeService, UsedInTypeSVCServiceTypeBundle, UsedInTypeSVCServiceTypeConfigGroup, UsedInTypeSPSArticleTypeGroup,
					MinDeliveryTime,  MinDeliveryTimeUnit, MaxDeliveryTime, MaxDeliveryTimeUnit, 					
					AmountInstallation, AdditionalInstallationService, ConsiderTarget,
					ISNULL(AdditionalInstallationService.SSPName, AdditionalInstallationService.Name) As AdditionalInstallationServiceName,					
					AdditionalInstallationService.AmountInstallation as AdditionalInstallationServiceAmountInstallation,	
					CASE WHEN EXISTS(SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1, R1.id, base.ID = R1.RequiredServices)) THEN 1 ELSE 0 END	AS HasRequiredServices,		 									
					ProvisioningProcess.WorkflowConfiguration.SSPFormTypeID as ProvisioningSSPFormTypeID,
					PrerequisitesAsql, Tags, ServiceType"
				});
			columns.Add(@"PaymentMethod, PaymentCycle, Amount, Amount__CC,
					PaymentMethod.DisplayString as PaymentMethodDisplayString, PaymentCycle.DisplayString as PaymentCycleDisplayString,
					AdditionalInstallationCharge, AdditionalUnInstallationCharge, AdditionalRepairCharge,
					AdditionalInstallationService.PaymentMethod as AdditionalInstallationServicePaymentMethod,
					AdditionalInstallationService.PaymentMethod.DisplayString as AdditionalInstallationServicePaymentMethodDisplayString,
					AdditionalInstallationService.PaymentCycle as AdditionalInstallationServicePaymentCycle,
					AdditionalInstallationService.PaymentCycle.DisplayString as AdditionalInstallationServicePaymentCycleDisplayString,
					AdditionalInstallationService.Amount as AdditionalInstallationServiceAmount");
			if (!GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating)
			{
				columns.Add(@"T(SPSRatingSummaryClassBase).[Count] as RateCount, 
					T(SPSRatingSummaryClassBase).[Average] as RateAverage");
			}
			return string.Join(",", columns);

		}

		/// <summary>
		/// Loads the prepared request and maps each row to a ServiceData. The type name and form
		/// name are resolved through configuration items. The description falls back to plain text
		/// converted from HTML. Prices are adjusted against the allowed catalogs, and the
		/// additional installation service is priced only in the service's own catalog.
		/// </summary>
		private List<ServiceData> GetServices(FragmentRequestBase request, Guid[] allowedCatalogs)
		{
			request.Load();

			List<ServiceData> result = new List<ServiceData>();

			foreach (DataRow requestRow in request.DataSet.Tables[0].Rows)
			{
				var minDeliveryTimeUnit = requestRow.Field<int?>("MinDeliveryTimeUnit");
				var maxDeliveryTimeUnit = requestRow.Field<int?>("MaxDeliveryTimeUnit");
				var descHTML = requestRow["SSPDescriptionHTML"].ToString();
				Guid customFormTypeId = ConvertHelper.ParseGuid(requestRow["SSPFormTypeId"], Guid.Empty);
				// The name is looked up only for a non-empty id that configuration items contain;
				// otherwise it is empty.
				var customFormTypeName = customFormTypeId != Guid.Empty && (SPSDataEngineSchemaReader.ConfigurationItems?.Contains(customFormTypeId) ?? false)
					? SPSDataEngineSchemaReader.ConfigurationItems?[customFormTypeId]?.Name
					: "";
				Guid serviceRawTypeId = ServiceHelper.GetServiceTypeByUsedInType(requestRow);
				string serviceRawTypeName = serviceRawTypeId != Guid.Empty && (SPSDataEngineSchemaReader.ConfigurationItems?.Contains(serviceRawTypeId) ?? false)
					? SPSDataEngineSchemaReader.ConfigurationItems?[serviceRawTypeId]?.Name
					: "";
				// IconPath and ImagePath both take SSPImagePath.
				var iconPath = requestRow["SSPImagePath"].ToString();
				ServiceData service = new ServiceData
				{
					Name = requestRow["SSPName"].ToString(),
					ServiceNumber = requestRow["ArticleID"].ToString(),
					Id = ConvertHelper.ParseGuid(requestRow["ID"]),
					ObjectId = ConvertHelper.ParseGuid(requestRow["ObjectId"]),
					IconPath = iconPath,
					ImagePath = iconPath
				};
				service.Description = string.IsNullOrWhiteSpace(descHTML)
					? requestRow["SSPDescription"].ToString()
					: descHTML;
				service.DescriptionHTML = requestRow["SSPDescriptionHTML"].ToString();
				service.State = ConvertHelper.ParseInt(requestRow["ServiceState"], 0);
				service.CustomFormTypeID = customFormTypeId;
				service.CustomFormTypeName = customFormTypeName;
				service.TypeId = serviceRawTypeId;
				service.TypeName = serviceRawTypeName;
				service.TargetType = (ServiceTargetType)ConvertHelper.ParseInt(requestRow["TargetType"], (int)ServiceTargetType.NotAvailable);
				service.TargetTypeName = ConvertHelper.ParseString(requestRow["TargetTypeDisplayString"], "");
				service.AllowIdenticalInstances = ConvertHelper.ParseInt(requestRow["AllowIdenticalInstances"], 0) == 1;
				service.CreateMultipleBookings = ConvertHelper.ParseInt(requestRow["CreateMultipleBookings"], 0) == 1;
				service.OneFromOptionalRequired = ConvertHelper.ParseInt(requestRow["OneFromOptionalRequired"], 0) == 1;
				service.ServiceFormMode = (ServiceFormMode)ConvertHelper.ParseInt(requestRow["ServiceFormMode"], (int)ServiceFormMode.RawDataOnly);
				service.InstallationCharge = (InstallationCharge)ConvertHelper.ParseInt(requestRow["InstallationCharge"], (int)InstallationCharge.NotAvailable);
				service.AmountInstallation = ConvertHelper.ParseInt(requestRow["AmountInstallation"], 0);
				service.ProvisioningFormTypeId = ConvertHelper.ParseGuid(requestRow["ProvisioningSSPFormTypeID"], Guid.Empty);
				service.RequiredServicesCount = ConvertHelper.ParseInt(requestRow["HasRequiredServices"], 0);
				service.InstanceTypeId = ConvertHelper.ParseGuid(requestRow["InstanceTypeId"], Guid.Empty);
				service.ProvisioningProcessId = ConvertHelper.ParseGuid(requestRow["ProvisioningProcess"], Guid.Empty);
				service.MinDeliveryTime = requestRow.Field<int?>("MinDeliveryTime");
				service.MinDeliveryTimeUnit = minDeliveryTimeUnit != null ? (SLATimeUnit?)minDeliveryTimeUnit.Value : null;
				service.MaxDeliveryTime = requestRow.Field<int?>("MaxDeliveryTime");
				service.MaxDeliveryTimeUnit = maxDeliveryTimeUnit != null ? (SLATimeUnit?)maxDeliveryTimeUnit.Value : null;
				service.PrerequisitesAsql = ConvertHelper.ParseString(requestRow["PrerequisitesAsql"], "");
				service.ConsiderTarget = ConvertHelper.ParseInt(requestRow["ConsiderTarget"], 0) == 1;
				service.Tags = ConvertHelper.ParseString(requestRow["Tags"], null);
				service.ServiceType = ConvertHelper.ParseInt(requestRow["ServiceType"], (int)ServiceAttributesRestriction.Ignored);
				service.HasRequiredServices = ConvertHelper.ParseInt(requestRow["HasRequiredServices"], 0) == 1;

				InitRatings(service, requestRow);
				// A custom form counts only when a type is set and the current user has permission
				// for it.
				service.CustomFormIsAllowed = service.CustomFormTypeID != Guid.Empty && PermissionHelper.CurrentUserHasPermissionsForCI(service.CustomFormTypeID);
				service.AdditionalInstallationService = new ServiceData
				{
					Id = ConvertHelper.ParseGuid(requestRow["AdditionalInstallationService"], Guid.Empty),
					Name = ConvertHelper.ParseString(requestRow["AdditionalInstallationServiceName"], ""),
					AmountInstallation = ConvertHelper.ParseInt(requestRow["AdditionalInstallationServiceAmountInstallation"], 0)
				};
				// Counts how many allowed catalogs list this service at top level and visible,
				// which enumerates the cached catalog list once per row.
				service.AllowedCatalogsNumber = GetCatalogsRelatedToService(service.Id, allowedCatalogs, null, false).Count();
				if (string.IsNullOrEmpty(service.Description) && !string.IsNullOrEmpty(service.DescriptionHTML))
				{
					service.Description = Valnonex.Common.Html.HtmlConverter.ConvertHtmlToPlainText(service.DescriptionHTML);
				}

				service.PricesHidden = !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
				// The raw price and its currency are set first, because AdjustServicePrices
				// converts from PriceCC or replaces these values.
				service.Price = ConvertHelper.ParseDecimal(requestRow["Amount"], decimal.Zero);
				service.PriceCC = ConvertHelper.ParseString(requestRow["Amount__CC"], "");
				service.PaymentMethodDisplayString = ConvertHelper.ParseString(requestRow["PaymentMethodDisplayString"], "");
				service.PaymentCycleDisplayString = ConvertHelper.ParseString(requestRow["PaymentCycleDisplayString"], "");
				service.AdditionalInstallationCharge = ConvertHelper.ParseDecimal(requestRow["AdditionalInstallationCharge"], decimal.Zero);
				service.AdditionalUninstallationCharge = ConvertHelper.ParseDecimal(requestRow["AdditionalUninstallationCharge"], decimal.Zero);
				service.AdditionalRepairCharge = ConvertHelper.ParseDecimal(requestRow["AdditionalRepairCharge"], decimal.Zero);
				service.PaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(requestRow["PaymentMethod"], (int)PaymentMethod.Included);
				service.PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(requestRow["PaymentCycle"], (int)PaymentCycle.None);
				// Uses the defaults: visibility is enforced, there is no parent, and no target
				// currency is given.
				AdjustServicePrices(service, allowedCatalogs);
				if (service.AdditionalInstallationService != null)
				{
					service.AdditionalInstallationService.Price = ConvertHelper.ParseDecimal(requestRow["AdditionalInstallationServiceAmount"], decimal.Zero);
					service.AdditionalInstallationService.PaymentMethod = (PaymentMethod)ConvertHelper.ParseInt(requestRow["AdditionalInstallationServicePaymentMethod"], (int)PaymentMethod.Included);
					service.AdditionalInstallationService.PaymentMethodDisplayString = ConvertHelper.ParseString(requestRow["AdditionalInstallationServicePaymentMethodDisplayString"], "");
					service.AdditionalInstallationService.PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(requestRow["AdditionalInstallationServicePaymentCycle"], (int)PaymentCycle.None);
					service.AdditionalInstallationService.PaymentCycleDisplayString = ConvertHelper.ParseString(requestRow["AdditionalInstallationServicePaymentCycleDisplayString"], "");
					AdjustServicePrices(service.AdditionalInstallationService, service.Catalog != null ? new[] { service.Catalog.Id } : Array.Empty<Guid>());
				}

				// No children are passed here. RecalculatePriceForCombinedServices recomputes the
				// flags of combined services with their children later.
				InitFlagServiceRequiredInfoForOrderingAndRequireConfiguration(service, null);
				result.Add(service);
			}
			return result;
		}

		/// <summary>
		/// Copies the rating average and count when ratings are enabled and the row has those
		/// columns, so rows from column lists without ratings are left at their defaults.
		/// </summary>
		private static void InitRatings(IServiceRateData service, DataRow dataRow)
		{
			if (!GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating && dataRow != null)
			{
				if (dataRow.Table.Columns.Contains("RateAverage"))
				{
					service.AverageRate = ConvertHelper.ParseDecimal(dataRow["RateAverage"], 0.0m);
				}
				if (dataRow.Table.Columns.Contains("RateCount"))
				{
					service.RatingsCount = ConvertHelper.ParseInt(dataRow["RateCount"], 0);
				}
			}
		}

		/// <summary>
		/// Formats DeliveryTime from the minimum and maximum. A bound counts only when both its
		/// time and its unit are above zero, and a null value fails that test. For example, a
		/// minimum of 2 with a day unit and no maximum uses the MinDeliveryTime text. Both set use
		/// the range text. Neither set leaves DeliveryTime unchanged.
		/// </summary>
		public static void InitServiceDeliveryTime(ServiceInfoDetail serviceInfoDetails)
		{
			if (serviceInfoDetails == null)
			{
				return;
			}
			var minTime = serviceInfoDetails.MinDeliveryTime;
			var minTimeUnit = serviceInfoDetails.MinDeliveryTimeUnit;
			var maxTime = serviceInfoDetails.MaxDeliveryTime;
			var maxTimeUnit = serviceInfoDetails.MaxDeliveryTimeUnit;
			var isMinSet = minTime > 0 && minTimeUnit > 0;
			var isMaxSet = maxTime > 0 && maxTimeUnit > 0;
			if (isMinSet || isMaxSet)
			{
				var minUnit = isMinSet ? PickupHelper.GetDisplayString("SVCServiceLevelAgreementPickupTimeUnit", (int)minTimeUnit) : null;
				var maxUnit = isMaxSet ? PickupHelper.GetDisplayString("SVCServiceLevelAgreementPickupTimeUnit", (int)maxTimeUnit) : null;
				if (isMinSet && isMaxSet)
				{
					serviceInfoDetails.DeliveryTime = GetString("DeliveryTimeRange", minTime, minUnit, maxTime, maxUnit);
				}
				else if (isMinSet)
				{
					serviceInfoDetails.DeliveryTime = GetString("MinDeliveryTime", minTime, minUnit);
				}
				else
				{
					serviceInfoDetails.DeliveryTime = GetString("MaxDeliveryTime", maxTime, maxUnit);
				}
			}
		}

		/// <summary>
		/// Formats a localized resource string of this class with the given arguments.
		/// </summary>
		private static string GetString(string key, params object[] args)
		{
			return Valnonex.Resources.GRM.GetHelper(typeof(Portfolio)).GetTypeString(key, args);
		}

		/// <summary>
		/// True when ordering needs input from the user: required or excluding services, a target
		/// type, a custom form, or an additional installation service with a non-empty id.
		/// </summary>
		private bool RequireAdditionalInfo<T>(T srv) where T : IServiceCommon, IServicePriceData
		{
			return srv != null && (srv.RequiredServicesCount > 0 || srv.ExcludingServicesCount > 0 || srv.HasRequiredServices || srv.HasExcludingServices || srv.TargetType != ServiceTargetType.NotAvailable || srv.CustomFormTypeID != Guid.Empty || (srv.AdditionalInstallationService != null && srv.AdditionalInstallationService.GetId() != Guid.Empty));
		}

		/// <summary>
		/// Sets RequireAdditionalInfoForOrdering, which stays true once set and becomes true when
		/// the service or any child in the hierarchy needs input. When children are given,
		/// RequireConfiguration is true if the hierarchy has any element. In that case input is
		/// also required. A null child list leaves RequireConfiguration untouched, and an empty
		/// array sets it to false.
		/// </summary>
		private void InitFlagServiceRequiredInfoForOrderingAndRequireConfiguration<T>(T serviceData, CombinedServiceElementInfo[] childServices = null) where T : IServiceCommon, IServicePriceData
		{
			if (serviceData != null)
			{
				bool requireAdditionalInformation = serviceData.RequireAdditionalInfoForOrdering || RequireAdditionalInfo(serviceData);
				if (childServices != null)
				{
					int combinedServicesTotalCount = 0;
					int optionalPreselectedServicesCount = 0;
					Hierarchy.PassThrougHierarchy(childServices, s => s.ChildServices, s =>
					{
						if (!requireAdditionalInformation)
						{
							requireAdditionalInformation = RequireAdditionalInfo(s);
						}
						combinedServicesTotalCount++;
					});
					var mandatoryServices = CombinedServiceHelper.GetCombinedServicesMandatoryServices(childServices);
					mandatoryServices.ToList().ForEach(mandatoryOrPreselectedService =>
					{
						if (mandatoryOrPreselectedService.IsAlternativeSet)
						{
							optionalPreselectedServicesCount++;
						}
					});
					var requireConfiguration = combinedServicesTotalCount + optionalPreselectedServicesCount > 0;
					if (!requireAdditionalInformation)
					{
						requireAdditionalInformation = requireConfiguration;
					}
					serviceData.RequireConfiguration = requireConfiguration;
				}
				serviceData.RequireAdditionalInfoForOrdering = requireAdditionalInformation;
			}
		}
		/// <summary>
		/// Adds pricing lines for one booked service and its children and returns how many items
		/// were counted. The service itself counts one and an installation service one more.
		/// Children are matched to child bookings by ServiceID, and a child without a booking gets
		/// null. The calculation is added before the children are processed, so a child's surcharge
		/// written to it still counts.
		/// </summary>
		private static int AddServicePricing(ServiceBookingInfo booking,
											  ServiceInfoDetail serviceDetails,
											  ServiceInfoDetail parentService,
											  CalculationInfo parentCalculation,
											  int amount,
											  ICollection<ServicePricingDetails> pricings,
											  ICollection<CalculationInfo> calculations,
											  string totalCurrencyCode)
		{
			int result = 1;
			string serviceCurrencyCode = GetCurrencyCode(serviceDetails);
			var serviceCurrency = CurrencyHelper.GetActiveCurrencyByCode(serviceCurrencyCode);
			string serviceCurrencySymbol = serviceCurrency != null ? serviceCurrency.CurrencySymbol : "";
			Guid serviceCurrencyId = serviceCurrency?.ID ?? Guid.Empty;
			var bookingID = GetIdPropertySafe(booking, b => b.FragmentID);
			var bookingTargetID = GetIdPropertySafe(booking, b => b.TargetID);
			var bookingTargetServiceID = GetIdPropertySafe(booking, b => b.TargetServiceId);
			var bookingCustomFormTypeId = GetIdPropertySafe(booking, b => b.CustomFormTypeId);
			var bookingCustomFormObjectId = GetIdPropertySafe(booking, b => b.CustomFormObjectId);
			// A target service's display name is preferred, then the target's name, and otherwise
			// the name is empty.
			string bookingTargetServiceDisplayName = bookingTargetServiceID.HasValue
				? GetObjectDisplayName(bookingTargetServiceID.Value, PortalConsts.ServiceClassName)
				: bookingTargetID.HasValue
					? GetObjectDisplayName(bookingTargetID.Value, "SPSTargetingClassTarget")
					: "";

			// Builds the calculation first, because its ConsiderAdditionalInstallationCosts
			// decides whether the flat-fee line below is added.
			var calculation = GetServiceCalculations(serviceDetails, amount, parentService, parentCalculation, totalCurrencyCode);
			pricings.Add(new ServicePricingDetails
			{
				BookingID = bookingID,
				IsDirectlySelected = true,
				IsChildService = parentService != null || booking.AdditionalInstallationService,
				ServiceID = serviceDetails.ID,
				ServiceArticleID = serviceDetails.ServiceID,
				ServiceName = serviceDetails.ServiceName,
				Quantity = amount,
				CreateMultipleBooking = serviceDetails.CreateMultipleBookings,
				Payment = GetPaymentString(serviceDetails),
				// Recurring costs shortly called price in UI code
				Price = amount * serviceDetails.Price,
				CurrencySymbol = serviceCurrencySymbol,
				CurrencyId = serviceCurrencyId,
				TargetID = bookingTargetID,
				TargetServiceID = bookingTargetServiceID,
				TargetDisplayName = bookingTargetServiceDisplayName,
				CustomFormTypeID = bookingCustomFormTypeId,
				CustomFormObjectID = bookingCustomFormObjectId
			});

			// An AdditionalOnce child with an in-set charge gets a separate line. Its payment text
			// is "Once" unless the parent has a payment cycle, whose display string is then used.
			if (serviceDetails.PriceType == ServicePriceType.AdditionalOnce && serviceDetails.ChargeInSet > decimal.Zero)
			{
				string paymentCycleString = Valnonex.Resources.GRM.GetString(typeof(Portfolio), "Once");
				if (parentService != null && parentService.PaymentCycle != PaymentCycle.None)
				{
					paymentCycleString = PickupHelper.GetDisplayString("SVCServicePickupPaymentCycle", (int)parentService.PaymentCycle);
				}
				pricings.Add(new ServicePricingDetails
				{
					Payment = paymentCycleString,
					ServiceName = PickupHelper.GetDisplayString("SVCServiceSetPickupPaymentMethod", (int)ServicePriceType.Micro),
					// Parent is monthly, Included costs are one time by default 
					Price = amount * serviceDetails.ChargeInSet,
					CurrencySymbol = serviceCurrencySymbol,
					CurrencyId = serviceCurrencyId
				});
			}

			// A flat-fee installation line is priced per unit: amount 3 with a charge of 5 gives
			// 15. It is skipped for Micro and Included children, whose calculation drops
			// installation costs.
			if (serviceDetails.InstallationChargeType == InstallationCharge.WithFlatFee && calculation.ConsiderAdditionalInstallationCosts)
			{
				pricings.Add(new ServicePricingDetails
				{
					Price = amount * serviceDetails.AdditionalInstallationCharge,
					CurrencySymbol = serviceCurrencySymbol,
					CurrencyId = serviceCurrencyId
				});
			}

			// The installation service line uses a quantity of amount times AmountInstallation.
			// For example, amount 2, AmountInstallation 3 and price 5 give quantity 6 and price
			// 30.
			if (serviceDetails.InstallationChargeType == InstallationCharge.WithInstallationService && serviceDetails.InstallationService != null)
			{
				ServiceInfo installationService = serviceDetails.InstallationService;
				string serviceInstallationCurrencyCode = GetCurrencyCode(installationService);
				var serviceInstalationCurrency = CurrencyHelper.GetActiveCurrencyByCode(serviceInstallationCurrencyCode);
				string serviceInstallationCurrencySymbol = serviceInstalationCurrency != null ? serviceInstalationCurrency.CurrencySymbol : "";
				Guid serviceInstallationCurrencyId = serviceInstalationCurrency?.ID ?? Guid.Empty;
				pricings.Add(new ServicePricingDetails
				{
					ServiceID = installationService.ID,
					ServiceArticleID = installationService.ServiceID,
					ServiceName = installationService.ServiceName,
					Quantity = amount * serviceDetails.AmountInstallation,
					Payment = GetPaymentString(installationService),
					// Recurring costs shortly called price in UI code
					Price = amount * serviceDetails.AmountInstallation * installationService.Price,
					CurrencySymbol = serviceInstallationCurrencySymbol,
					CurrencyId = serviceInstallationCurrencyId,
				});
				result += 1;
			}

			calculations.Add(calculation);
			if (serviceDetails.ChildServices != null)
			{
				result += serviceDetails.ChildServices.Sum(s => AddServicePricing(booking?.ChildServices != null ? Array.Find(booking.ChildServices, b => b.ServiceID == s.ID) : null, s, serviceDetails, calculation, amount, pricings, calculations, totalCurrencyCode));
			}
			return result;
		}

		/// <summary>
		/// Returns the catalog currency, or the default currency when the service has no catalog.
		/// </summary>
		private static string GetCurrencyCode(IServicePriceData service)
		{
			return service.Catalog?.CurrencyCode ?? CurrencyHelper.DefaultCurrency.CurrencyCode;
		}

		/// <summary>
		/// A recurring payment shows as method and cycle, for example "Recurring, Monthly"; any
		/// other method shows only the method text.
		/// </summary>
		private static string GetPaymentString(IServicePriceData serviceInfo)
		{
			return serviceInfo.PaymentMethod == PaymentMethod.Recurring
			    ? $"{serviceInfo.PaymentMethodDisplayString}, {serviceInfo.PaymentCycleDisplayString}"
			    : serviceInfo.PaymentMethodDisplayString;
		}

		/// <summary>
		/// Builds the calculation record for one service: base price and method, plus a flat fee or
		/// installation-service terms depending on ChargeType. Inside a parent whose ServiceType is
		/// not Ignored, the price type changes it. AdditionalOnce adds ChargeInSet once to the
		/// parent's Surcharge, regardless of amount. Micro drops installation costs, and Included
		/// also zeroes the payment. Amounts are converted into currencyCode last.
		/// </summary>
		private static CalculationInfo GetServiceCalculations(ServiceInfo serviceDetails, int amount, ServiceInfo parentService, CalculationInfo parentCalculation, string currencyCode)
		{
			CalculationInfo result = new CalculationInfo
			{
				OrderAmount = amount,
				CalculationPaymentMethod = serviceDetails.PaymentMethod,
				CalculationPaymentCycle = serviceDetails.PaymentCycle,
				PaymentAmount = serviceDetails.Price,
				ChargeType = serviceDetails.ChargeType,
				ConsiderAdditionalInstallationCosts = true
			};
			if (serviceDetails.ChargeType == InstallationCharge.WithFlatFee)
			{
				result.AdditionalInstallationCharge = serviceDetails.AdditionalInstallationCharge;
			}
			if (serviceDetails.ChargeType == InstallationCharge.WithInstallationService)
			{
				// With an installation-service charge type, InstallationService must be loaded.
				var installationDetails = serviceDetails.InstallationService;
				result.AdditionaAmount = serviceDetails.AmountInstallation;
				result.AdditionalServiceAmount = installationDetails.Price;
				result.AdditionalServicePaymentMethod = installationDetails.PaymentMethod;
				result.AdditionalServicePaymentCycle = installationDetails.PaymentCycle;
			}

			// Marks the record as an additional service when it is the parent's installation
			// service.
			result.IsAdditionalService = parentService?.InstallationService != null && parentService.InstallationService.ID == serviceDetails.ID;

			if (parentService != null && parentService.ServiceType != (int)ServiceAttributesRestriction.Ignored)
			{
				switch (serviceDetails.PriceType)
				{
					case ServicePriceType.AdditionalOnce:
						if (parentCalculation != null)
						{
							parentCalculation.Surcharge += serviceDetails.ChargeInSet;
						}
						break;
					case ServicePriceType.Micro:
						result.ConsiderAdditionalInstallationCosts = false;
						break;
					case ServicePriceType.Included:
						result.ConsiderAdditionalInstallationCosts = false;
						result.PaymentAmount = decimal.Zero;
						result.CalculationPaymentMethod = PaymentMethod.Included;
						result.CalculationPaymentCycle = PaymentCycle.None;
						break;
				}
			}

			ApplyCurrencyRates(serviceDetails, result, currencyCode);
			return result;
		}

		/// <summary>
		/// Converts the record's amounts into currencyCode. The source is the catalog currency when
		/// the price was adjusted through a catalog, otherwise the default currency; the
		/// installation service gets its own rate. For example, a rate of 0.9 turns a PaymentAmount
		/// of 100 into 90. An empty target code or a null rate keeps the rate at one, and Surcharge
		/// is not converted.
		/// </summary>
		private static void ApplyCurrencyRates(ServiceInfo serviceInfo, CalculationInfo calculationInfo, string currencyCode)
		{
			decimal exchangeRate = decimal.One;
			var defaultCurrencyCode = CurrencyHelper.DefaultCurrency.CurrencyCode;
			var sourceCurrencyCode = serviceInfo.PriceAdjusted && serviceInfo.Catalog != null
				? serviceInfo.Catalog.CurrencyCode
				: defaultCurrencyCode;
			if (!string.IsNullOrEmpty(currencyCode))
			{
				ExchangeRateInfo rateInfo = CurrencyHelper.GetCurrencyRate(currencyCode, sourceCurrencyCode);
				if (rateInfo != null)
				{
					exchangeRate = rateInfo.Rate;
				}
			}
			decimal exchangeRateForInstallations = decimal.One;
			var installationService = serviceInfo.InstallationService;
			var sourceCurrencyCodeForInstallations = installationService?.Catalog != null && installationService.PriceAdjusted
				? serviceInfo.InstallationService.Catalog.CurrencyCode
				: defaultCurrencyCode;
			if (!string.IsNullOrEmpty(currencyCode))
			{
				ExchangeRateInfo rateInfo = CurrencyHelper.GetCurrencyRate(currencyCode, sourceCurrencyCodeForInstallations);
				if (rateInfo != null)
				{
					exchangeRateForInstallations = rateInfo.Rate;
				}
			}
			calculationInfo.PaymentAmount = calculationInfo.PaymentAmount * exchangeRate;
			calculationInfo.AdditionalServiceAmount = calculationInfo.AdditionalServiceAmount * exchangeRateForInstallations;
			calculationInfo.AdditionalInstallationCharge = calculationInfo.AdditionalInstallationCharge * exchangeRate;
		}


		#region GetServicePricing helpers methods

		/// <summary>
		/// Reads the fragment's type, that type's display expression and the object id, and
		/// evaluates the expression on the object. It returns null when the type or the expression
		/// is missing.
		/// </summary>
		private static string GetObjectDisplayName(Guid fragmentId, string fragmentName)
		{
			Guid fragmentTypeID = ConvertHelper.ParseGuid(ClassReader.GetValue(fragmentName, fragmentId, "T(SPSCommonClassBase).TypeId"), Guid.Empty);
			if (fragmentTypeID != Guid.Empty)
			{
				var displayExpr = SPSDataEngineSchemaReader.TypeGetMetaInfo(fragmentTypeID, "DisplayExpression");
				var objectId = ConvertHelper.ParseGuid(ClassReader.GetValue(fragmentName, fragmentId, "[Expression-ObjectID]"), Guid.Empty);
				if (!string.IsNullOrEmpty(displayExpr))
				{
					return ObjectReader.GetValue(fragmentTypeID, objectId, displayExpr) as string;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for a null booking or an empty id, so absent values stay null in the
		/// pricing lines instead of showing an empty Guid.
		/// </summary>
		private static Guid? GetIdPropertySafe(ServiceBookingInfo info, Func<ServiceBookingInfo, Guid> property)
		{
			if (info != null)
			{
				var id = property(info);
				return id == Guid.Empty ? (Guid?)null : id;
			}
			return null;
		}
		#endregion
		#endregion
	}
}
