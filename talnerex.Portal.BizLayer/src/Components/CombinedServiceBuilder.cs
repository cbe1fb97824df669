/*
 * Builds trees of combined services (bundles, sets and configuration groups) for the portal, with
 * their pricing and installation data, out of data-layer fragments. GetAllServicesData is the core
 * path. It loads the relation rows under the requested top services and indexes them by container
 * object ID. It then loads every referenced service row in one query, fills each top service, and
 * hands off to FillCombinedServiceInfo, which recurses through the relation index to build
 * ChildElements. Prices come from the catalog portfolio, and GetCombinedServiceInfoById adds
 * required services and totals. ShowPrices is static and shared by all instances; each constructor
 * overwrites it from global configuration.
 */
using Valnonex.BizLogic.Common.Utility;
using DataLayerHelper = Valnonex.BizLogic.Common.Utility.DataLayerHelper;
using OrderCostsInfo = Valnonex.ServiceCatalog.Contracts.DataContracts.OrderCostsInfo;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.Portal.BizLayer.Components;
using ServiceHelper = talnerex.Portal.BizLayer.Components.ServiceHelper;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace talnerex.Portal.Bizlayer.Components
{
	public class CombinedServiceBuilder
	{
		#region Properties
		/// <summary>
		/// State value that services must have to be loaded; GetAllServicesData adds it as a filter
		/// unless IgnoreServiceState is set.
		/// </summary>
		private const int ActiveObjectState = 1012;

		/// <summary>
		/// Backing field for CatalogPortfolio; it stays null until the property is first read.
		/// </summary>
		private IServiceCatalogPortfolio _portfolio;
		/// <summary>
		/// Resolves the portfolio from the service locator on first use and reuses that instance
		/// for the rest of this builder's life.
		/// </summary>
		private IServiceCatalogPortfolio CatalogPortfolio => _portfolio ?? (_portfolio = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>());
		/// <summary>
		/// Catalog IDs used to look up portfolio items, adjust prices and decide whether a child
		/// survives the audience check in FillCombinedServiceInfo.
		/// </summary>
		public Guid[] AllowedCatalogs { get; set; }
		/// <summary>
		/// Both constructors set this to true, so every branch guarded by LoadPrices runs for any
		/// instance built here.
		/// </summary>
		private bool LoadPrices { get; }
		/// <summary>
		/// Static, so the value is shared by all instances and by the static
		/// ConvertServiceElements. The most recently constructed builder decides it for everyone.
		/// </summary>
		private static bool ShowPrices { get; set; }
		/// <summary>
		/// When true, the uninstall service ID is not gathered for loading, and each child's
		/// UnInstallationService stays an empty detail object.
		/// </summary>
		public bool SkipLoadingUninstallServiceData { get; set; }
		/// <summary>
		/// Chooses which column groups GetServiceColumnsToLoad puts in the service query; both
		/// constructors enable all four groups.
		/// </summary>
		public CombinedServiceBuilderServiceInfoLoadOptions LoadServicesDataOptions { get; set; }
		/// <summary>
		/// When true, every built child is attached to its parent whatever its catalog or audience
		/// setting.
		/// </summary>
		public bool IgnoreCatalogRestricitions { get; set; }
		/// <summary>
		/// When true, the first-level query drops the ActiveObjectState filter, so services in any
		/// state are loaded.
		/// </summary>
		public bool IgnoreServiceState { get; set; }
		// used for recalculation
		private Guid[] _recipientIDs { get; set; }
		// used for generating service's display name.
		private readonly string _bundlePrefix = string.Empty;
		/// <summary>
		/// Group and set prefixes stay empty unless the prefix constructor sets them. With an empty
		/// prefix, GetFullServiceName returns the bare service name.
		/// </summary>
		private readonly string _groupPrefix = string.Empty;
		private readonly string _setPrefix = string.Empty;

		/// <summary>
		/// Field initializers run before the constructor body, so the current interactive user's ID
		/// is already set when the constructors fall back to it for _recipientIDs.
		/// </summary>
		private readonly Guid _userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
		#endregion

		#region Constructors
		/// <summary>
		/// Builder for a given set of catalogs. It leaves the display-name prefixes empty, so full
		/// names equal service names.
		/// </summary>
		public CombinedServiceBuilder(Guid[] allowedCatalogs, Guid[] recipientIDs = null)
		{
			AllowedCatalogs = allowedCatalogs;
			// Overwrites the static ShowPrices for all instances with the current configuration
			// value.
			ShowPrices = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
			LoadPrices = true;
			// Enables base data, state, type and localized strings, so the service query loads
			// every column group.
			LoadServicesDataOptions = new CombinedServiceBuilderServiceInfoLoadOptions
				{
					LoadBaseData = true,
					LoadState = true,
					LoadType = true,
					LoadLocalizedStrings = true
				};
			// With no recipients given, the current user is the only recipient. For example,
			// passing null yields an array holding just _userId.
			_recipientIDs = recipientIDs ?? new[] { _userId };
		}

		/// <summary>
		/// Builder that prefixes display names by combined type. AllowedCatalogs is not assigned
		/// here; callers set it through the public property.
		/// </summary>
		public CombinedServiceBuilder(string setPrefix, string bundlePrefix, string groupPrefix)
		{
			_bundlePrefix = bundlePrefix;
			_groupPrefix = groupPrefix;
			_setPrefix = setPrefix;
			ShowPrices = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
			LoadPrices = true;
			LoadServicesDataOptions = new CombinedServiceBuilderServiceInfoLoadOptions
				{
					LoadBaseData = true,
					LoadState = true,
					LoadType = true,
					LoadLocalizedStrings = true
				};
			// Recipients are always just the current user for builders made this way.
			_recipientIDs = new[] { _userId };
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Loads one combined service of the given type and, when it is found, completes it with
		/// required services and total costs. Returns null when no service row matches the ID.
		/// </summary>
		public CombinedServiceInfo GetCombinedServiceInfoById(Guid combinedServiceFragmentId, CombinedServiceType combinedType, string where = null)
		{
			// The template is the object that GetAllServicesData fills and returns, so its ID,
			// type and level seed the result.
			CombinedServiceInfo[] combinedServicesData = {new CombinedServiceInfo
			{
				ID = combinedServiceFragmentId,
				NestingLevel = 0,
				PricesHidden = !ShowPrices,
				CombinedServiceType = combinedType
			}};

			// No payment template is passed, so payment cycle and method come from the loaded
			// service row.
			var combinedServiceData = GetAllServicesData(combinedServicesData, where, null).FirstOrDefault();
			if (combinedServiceData != null)
			{
				// Uses the loaded service's currency code (PriceCC) when resolving required
				// services.
				InitRequiredServices(combinedServiceData, combinedServiceData.PriceCC);
				// Totals are computed after required services are initialised, so they reflect the
				// tree as it stands then.
				combinedServiceData.TotalCosts = CalculateTotalCosts(combinedServiceData);
			}

			// Only this entry point sets TotalCosts; the array-returning methods leave it unset.
			return combinedServiceData;
		}

		/// <summary>
		/// Gathers the combined service and all its descendants by ID and lets the portfolio
		/// initialise their required services for the recipients and allowed catalogs.
		/// </summary>
		private void InitRequiredServices(CombinedServiceInfo combinedService, string currencyCode)
		{
			if (combinedService == null)
				return;

			// The root is added first, so a descendant carrying the root's ID is not added again.
			var collectedServices = new Dictionary<Guid, ServiceInfo>
			{
				{ combinedService.ID, combinedService }
			};

			// Walks the whole child tree through ChildElements. When the same service ID appears
			// in several places, only the first one visited is kept.
			Hierarchy.PassThrougHierarchy(combinedService.ChildElements, s => s.ChildElements, s =>
				{
					if (!collectedServices.ContainsKey(s.ID))
						collectedServices.Add(s.ID, s);
				});

			CatalogPortfolio.InitRequiredServices(_recipientIDs, collectedServices, AllowedCatalogs, true, false, currencyCode);
		}

		/// <summary>
		/// Flattens the tree to elements (hidden ones are skipped) and lets the helper pick the
		/// mandatory services. It then totals them with their group IDs in the user's preferred
		/// currency.
		/// </summary>
		private OrderCostsInfo CalculateTotalCosts(CombinedServiceInfo combinedService)
		{
			var dicContainer = new Dictionary<Guid, ServiceInfo>();
			// dicContainer only collects the converted elements for ConvertServiceElements; it is
			// not read afterwards.
			var allServices = CombinedServiceHelper.GetCombinedServicesMandatoryServices(ConvertServiceElements(combinedService.ChildElements, dicContainer));
			Guid[] serviceIds = allServices.Select(s => s.ID).ToArray();
			// Only services with a relation row ID are included. For example, three mandatory
			// services, of which one has an empty ServiceGroupId, give three service IDs but two
			// group IDs.
			Guid[] groupIDs = allServices.Where(s => s.ServiceGroupId != Guid.Empty).Select(s => s.ServiceGroupId).ToArray();
			// Falls back to the global default currency when the user has no preferred currency
			// code.
			string currencyCode = BizLayer.Utility.Common.GetUserPrefferedCurrencyCode(_userId) ?? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
			return CombinedServiceCosts.CalculateServicesTotal(combinedService, serviceIds, groupIDs, currencyCode);
		}

		/// <summary>
		/// Loads the template's service, copying the template's payment cycle and method onto the
		/// result. Returns null when nothing is found.
		/// </summary>
		public CombinedServiceInfo GetCombinedServiceInfoExt(CombinedServiceInfo serviceInfoTemplate, string where)
		{
			// The template itself is the object that gets filled and returned. Its
			// CombinedServiceType is used as given rather than forced to Bundle.
			CombinedServiceInfo[] combinedServices = GetCombinedServicesInfoById(new[] { serviceInfoTemplate.ID }, where, serviceInfoTemplate);
			return combinedServices.Length > 0 ? combinedServices[0] : null;
		}
		
		/// <summary>
		/// Makes one Bundle-typed template per ID and loads them all in a single pass. The result
		/// follows input order and omits IDs whose service row was not found.
		/// </summary>
		public CombinedServiceInfo[] GetCombinedServicesInfoById(Guid[] topServiceIDs, string where = null, CombinedServiceInfo serviceInfoTemplate = null)
		{
			var combinedServicesData = new List<CombinedServiceInfo>();
			// Duplicate IDs in the input give duplicate templates; each one that is found gets
			// filled separately.
			foreach (var topServiceID in topServiceIDs)
			{
				combinedServicesData.Add(new CombinedServiceInfo
				{
					ID = topServiceID,
					NestingLevel = 0,
					PricesHidden = !ShowPrices,
					CombinedServiceType = CombinedServiceType.Bundle
				});
			}
			return GetAllServicesData(combinedServicesData.ToArray(), where, serviceInfoTemplate);
		}

		/// <summary>
		/// Maps a service type ID to its combined type. Any ID that is not the set, bundle or
		/// configuration group type, including Guid.Empty, maps to Service.
		/// </summary>
		public static CombinedServiceType GetCombinedServiceTypeFromTypeId(Guid typeId)
		{
			if (typeId == PortalConsts.ServiceSetTypeID)
				return CombinedServiceType.Set;
			if (typeId == PortalConsts.ServiceBundleTypeID)
				return CombinedServiceType.Bundle;
			if (typeId == PortalConsts.ConfigurationGroupTypeID)
				return CombinedServiceType.Group;
			return CombinedServiceType.Service;
		}

		/// <summary>
		/// Recursively converts a service tree to element objects. Each converted element is added
		/// to collectedServices unless its ID is already present. A hidden service is dropped with
		/// its whole subtree when skipHiddenServices is true.
		/// </summary>
		public static CombinedServiceElementInfo[] ConvertServiceElements(
			IEnumerable<CombinedServiceInfo> services,
			Dictionary<Guid, ServiceInfo> collectedServices,
			bool skipHiddenServices = true)
		{
			var serviceElements = new List<CombinedServiceElementInfo>();
			foreach (var service in services)
			{
				var serviceElement = new CombinedServiceElementInfo
				{
					PricesHidden = !ShowPrices,
					TopCombinedServiceId = service.TopCombinedServiceId,
				};
				// Initialize runs before the hidden check, so a hidden service is still
				// initialised and then discarded.
				serviceElement.Initialize(service);
				if (skipHiddenServices && service.Hidden)
					continue;

				serviceElement.CombinedServiceType = service.ServiceType;
				serviceElement.CustomFormTypeID = service.CustomFormTypeID;
				serviceElement.CustomFormIsAllowed = service.CustomFormIsAllowed;
				serviceElement.Group = service.Group;
				serviceElement.GroupName = service.GroupName;
				serviceElement.Hidden = service.Hidden;
				serviceElement.TypeID = service.TypeID;
				serviceElement.TypeName = service.TypeName;
				serviceElement.IsAlternativeSet = service.IsAlternativeSet;
				serviceElement.UseDropdownToSelectOptions = service.UseDropdownToSelectOptions;
				serviceElement.CollapsedByDefault = service.CollapsedByDefault;
				serviceElement.Hidden = service.Hidden;
				serviceElement.IsPreselected = service.IsPreselected;
				serviceElement.IsMandatory = service.OrderIsMandatory;
				serviceElement.PositionInGroup = service.PositionInGroup;
				serviceElement.PriceType = service.PriceType;
				serviceElement.ChargeInSet = service.ChargeInSet;
				serviceElement.AllowChangeQuantity = service.AllowChangeQuantity;
				serviceElement.ServiceName = service.ServiceFullName;
				serviceElement.TargetType = service.TargetType;
				serviceElement.Price = service.Price;
				serviceElement.ServiceGroupId = service.ServiceGroupId;
				serviceElement.PriceAdjusted = service.PriceAdjusted;
				// Top-level services without a parent get Guid.Empty as their parent ID.
				serviceElement.ParentServiceId = service.ParentService?.ID ?? Guid.Empty;
				serviceElement.ServiceTypeDisplayString = service.ServiceTypeDisplayString;
				serviceElement.ObjectID = service.ObjectID;
				if (service.InstallationInfo?.AdditionalService != null)
					serviceElement.InstallationService = service.InstallationInfo.AdditionalService;

				serviceElements.Add(serviceElement);
				// The first element seen for an ID wins; later duplicates are still returned in
				// the array but not recorded here.
				if (!collectedServices.ContainsKey(serviceElement.ID))
					collectedServices.Add(serviceElement.ID, serviceElement);
				if (service.ChildElements.Count > 0)
				{
					// The recursive call omits skipHiddenServices, so nested levels always skip
					// hidden services even when the caller passed false.
					serviceElement.ChildServices = ConvertServiceElements(service.ChildElements, collectedServices);
				}
			}
			return serviceElements.ToArray();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Prefixes the name with the configured prefix for the combined type. For example, with
		/// _setPrefix "Set" a set named "Office" becomes "Set Office". A plain service, or an empty
		/// prefix, returns the name unchanged.
		/// </summary>
		private string GetFullServiceName(CombinedServiceType serviceType, string serviceName)
		{
			string prefix = string.Empty;
			switch (serviceType)
			{
				case CombinedServiceType.Bundle:
					prefix = _bundlePrefix;
					break;
				case CombinedServiceType.Group:
					prefix = _groupPrefix;
					break;
				case CombinedServiceType.Set:
					prefix = _setPrefix;
					break;
			}
			return string.IsNullOrEmpty(prefix) ? serviceName : prefix + " " + serviceName;
		}

		/// <summary>
		/// Builds the children of parentService from the relation rows filed under its ObjectID,
		/// then recurses into each child that is itself combined. Children are attached only if
		/// they pass the catalog audience rule. servicesByFragmentId must hold every referenced
		/// service, or the indexer throws KeyNotFoundException.
		/// </summary>
		private void FillCombinedServiceInfo(IReadOnlyDictionary<Guid, List<DataRow>> serviceElementsByObjId, IReadOnlyDictionary<Guid, DataRow> servicesByFragmentId, CombinedServiceInfo parentService, int level)
		{
			// A container with no relation rows is a leaf; its ChildElements are left untouched.
			if (!serviceElementsByObjId.TryGetValue(parentService.ObjectID, out var childElements))
			{
				return;
			}
			foreach (var childElement in childElements)
			{
				var combinedService = new CombinedServiceInfo { ParentService = parentService, PricesHidden = !ShowPrices };
				// The Article column holds the child service's ID, and GetAllServicesData
				// collected it for loading, so this lookup finds the service row.
				var serviceData = servicesByFragmentId[(Guid) childElement["Article"]];
				ServiceHelper.FillServiceInfoFromDataRow(combinedService, serviceData, string.Empty, LoadPrices);
				combinedService.InstallationService = new ServiceInfoDetail();
				// Fills the installation service detail from the same lookup; its ID was gathered
				// from the AdditionalInstallationService column of the relation rows.
				if (combinedService.AdditionalInstallationService != Guid.Empty)
				{
					ServiceHelper.FillServiceInfoFromDataRow(combinedService.InstallationService,
						servicesByFragmentId[combinedService.AdditionalInstallationService],
						string.Empty,
						LoadPrices);
				}
				combinedService.UnInstallationService = new ServiceInfoDetail();
				// When uninstall data is skipped, its ID was never queried, so it must not be
				// looked up here.
				if (!SkipLoadingUninstallServiceData)
				{
					if (combinedService.AdditionalUninstallationService != Guid.Empty)
					{
						ServiceHelper.FillServiceInfoFromDataRow(combinedService.UnInstallationService,
							servicesByFragmentId[combinedService.AdditionalUninstallationService],
							string.Empty,
							LoadPrices);
					}
				}

				// The ID of the relation row, not of the service. The same service placed in two
				// containers therefore gets two different ServiceGroupId values.
				combinedService.ServiceGroupId = ConvertHelper.ParseGuid(childElement["ID"]);
				combinedService.Hidden = ConvertHelper.ParseInt(childElement["Hidden"]) == 1;
				// TypeID was set by FillServiceInfoFromDataRow above, so this must run after that
				// call.
				combinedService.ServiceType = GetCombinedServiceTypeFromTypeId(combinedService.TypeID);
				combinedService.GroupPosition = ConvertHelper.ParseInt(childElement["SetPosition"], 0);
				combinedService.Group = (int)childElement["SetName"];
				combinedService.GroupName = childElement["SetNameDisplay"].ToString();
				combinedService.PositionInGroup = ConvertHelper.ParseInt(childElement["ServiceOrder"], 0);
				// ServiceType is needed first, because the prefix depends on it.
				combinedService.ServiceFullName = GetFullServiceName(combinedService.ServiceType, combinedService.ServiceName);
				combinedService.ConsiderCatalogAudience = ConvertHelper.ParseBool(childElement["ConsiderServiceAudience"], false);
				var targetSourceType = (ServiceSetTargetSourceType) childElement["TargetSourceType"];
				// Only a target source of ItDeviceGroup keeps the service's own target type; every
				// other source resets it to Undefined.
				if (targetSourceType != ServiceSetTargetSourceType.ItDeviceGroup)
				{
					combinedService.TargetType = ServiceTargetType.Undefined;
				}
				combinedService.NestingLevel = level;
				// A form is allowed only when one is configured and the current user has
				// permission on that form's type.
				combinedService.CustomFormIsAllowed = combinedService.CustomFormTypeID != Guid.Empty && PermissionHelper.CurrentUserHasPermissionsForCI(combinedService.CustomFormTypeID);
				combinedService.PriceType = (ServicePriceType)ConvertHelper.ParseInt(childElement["PriceType"]);
				combinedService.AllowChangeQuantity = ConvertHelper.ParseBool(childElement["AllowChangeQuantity"], false);
				// All three flags equal ConsiderCatalogAudience. When it is true, the lookup gets
				// no parent and an empty group ID; when false, it gets the parent and this row's
				// group ID.
				bool useParentServiceCatalogAudience = combinedService.ConsiderCatalogAudience;
				bool considerServiceGroupID = combinedService.ConsiderCatalogAudience;
				bool considerParentService = combinedService.ConsiderCatalogAudience;
				CatalogPortfolioItemInfo item = CatalogPortfolio.GetCatalogPortfolioItem(combinedService.ID,
					AllowedCatalogs,
					useParentServiceCatalogAudience ? null : combinedService.ParentService,
					considerParentService,
					out var portfolio,
					considerServiceGroupID ? Guid.Empty : combinedService.ServiceGroupId);
				
				// A catalog is attached only when both the portfolio and the item were found;
				// otherwise Catalog keeps whatever the row fill left.
				if (portfolio != null && item != null)
				{
					combinedService.Catalog = CatalogPortfolio.ConvertCatalogPortfolioToCatalogInfo(portfolio, item);
				}
				// A catalog item with a custom price overrides the relation row's price type with
				// its own PaymentInSet.
				ServicePriceType priceType = item != null && item.CustomPrice ? item.PaymentInSet : combinedService.PriceType;

				// installation service data
				combinedService.InstallationInfo = FillInstallationInfo(combinedService, priceType, true);
				combinedService.InstallationChargeType = combinedService.InstallationInfo.ChargeType;
				// uninstallation service data
				combinedService.UninstallationInfo = FillInstallationInfo(combinedService, priceType, false);
				combinedService.UninstallationChargeType = combinedService.UninstallationInfo.ChargeType;

				// prices
				decimal chargeInSet = item != null && item.CustomPrice ? item.ChargeInSet : ConvertHelper.ParseDecimal(childElement["Surcharge"], decimal.Zero);

				bool priceAdjusted = false;
				// Price adjustment is limited to the service's own catalog, or to no catalogs when
				// none was attached.
				Guid[] catalogIds = combinedService.Catalog != null ? new[] { combinedService.Catalog.Id } : new Guid[0];
				if (LoadPrices)
				{
					// Only Free, ChargeInSet and ChangeRequired change prices here; any other
					// price type keeps the values loaded from the service row.
					switch (priceType)
					{
						case ServicePriceType.Free:
							combinedService.Price = decimal.Zero;
							combinedService.PaymentMethod = PaymentMethod.Free;
							combinedService.PaymentCycle = PaymentCycle.OneTime;
							combinedService.PaymentMethodDisplayString = PickupHelper.GetDisplayString("SVCServiceSetPickupPaymentMethod", (int)ServicePriceType.Free);
							combinedService.PaymentCycleDisplayString = string.Empty;
							break;
						case ServicePriceType.ChargeInSet:
							combinedService.ChargeInSet = chargeInSet;
							break;
						case ServicePriceType.ChangeRequired:
							combinedService.Price = chargeInSet;
							combinedService.ChargeInSet = chargeInSet;
							// also, since these services won't be charged separately set their additional installation charge to zero
							combinedService.AdditionalInstallationCharge = decimal.Zero;
							// A free parent would leave the child without a real payment method,
							// so the child is billed one-time instead.
							if (combinedService.ParentService.PaymentMethod == PaymentMethod.Free)
							{
								combinedService.PaymentMethod = PaymentMethod.OneTime;
								combinedService.PaymentCycle = PaymentCycle.OneTime;
							}
							else
							{
								combinedService.PaymentMethod = combinedService.ParentService.PaymentMethod;
								combinedService.PaymentCycle = combinedService.ParentService.PaymentCycle;
							}
							combinedService.PaymentMethodDisplayString = PickupHelper.GetDisplayString("SVCServiceSetPickupPaymentMethod", (int)ServicePriceType.ChangeRequired);
							combinedService.PaymentCycleDisplayString = string.Empty;
							break;
					}
					// Returns whether the portfolio changed any price properties; the result
					// decides the copy-back below.
					priceAdjusted = CatalogPortfolio.AdjustServicePrices(combinedService, catalogIds,
					                                                     useParentServiceCatalogAudience ? null : combinedService.ParentService,
					                                                     considerParentService, considerServiceGroupID);
				}

				combinedService.IsAlternativeSet = ConvertHelper.ParseInt(childElement["IsAlternativeSet"], 0) == 1;
				combinedService.UseDropdownToSelectOptions = ConvertHelper.ParseInt(childElement["UseDropdownToSelectOptions"], 0) == 1;
				combinedService.CollapsedByDefault = ConvertHelper.ParseInt(childElement["CollapsedByDefault"], 0) == 1;
				combinedService.AllowIdenticalInstances = ConvertHelper.ParseInt(serviceData["AllowIdenticalInstances"], 0) == 1;
				combinedService.CreateMultipleBookings = ConvertHelper.ParseInt(serviceData["CreateMultipleBookings"], 0) == 1;

				combinedService.OrderIsMandatory = ConvertHelper.ParseInt(childElement["MandatoryOrder"], 0) == 1;
				combinedService.IsPreselected = ConvertHelper.ParseInt(childElement["IsPreselected"], 0) == 1;
				combinedService.OneFromOptionalRequired = ConvertHelper.ParseInt(serviceData["OneFromOptionalRequired"], 0) == 1;

				if (priceAdjusted) // price properties were updated either due to payment in set settings or catalog price
				{
					// FillInstallationInfo ran before the adjustment, so the adjusted charge types
					// and charges are copied into the installation and uninstallation info.
					combinedService.InstallationInfo.ChargeType = combinedService.InstallationChargeType;
					combinedService.InstallationInfo.AdditionalCharge = combinedService.AdditionalInstallationCharge;

					combinedService.UninstallationInfo.ChargeType = combinedService.UninstallationChargeType;
					combinedService.UninstallationInfo.AdditionalCharge = combinedService.AdditionalUninstallationCharge;

				}
				// From here the info objects are the source, so the service-level fields end up
				// matching them whether or not prices were adjusted.
				combinedService.ChargeType = combinedService.InstallationInfo.ChargeType;
				combinedService.AdditionalInstallationCharge = combinedService.InstallationInfo.AdditionalCharge;
				combinedService.AmountInstallation = combinedService.InstallationInfo.AdditionalServiceCount;
				if (combinedService?.InstallationInfo?.AdditionalService != null)
				{
					// Records the installation service's price and ID on the child before that
					// service's own price is adjusted.
					combinedService.AdditionalServiceAmount = combinedService.InstallationInfo.AdditionalService.Price;
					combinedService.AdditionalInstallationService = combinedService.InstallationInfo.AdditionalService.ID;
					if (LoadPrices)
						CatalogPortfolio.AdjustServicePrices(combinedService.InstallationInfo.AdditionalService, catalogIds);
				}

				combinedService.AdditionalUninstallationCharge = combinedService.UninstallationInfo.AdditionalCharge;
				combinedService.UninstallationChargeType = combinedService.UninstallationInfo.ChargeType;
				if (combinedService?.UninstallationInfo?.AdditionalService != null)
				{
					combinedService.AdditionalUninstallationService = combinedService.UninstallationInfo.AdditionalService.ID;
					if (LoadPrices)
						CatalogPortfolio.AdjustServicePrices(combinedService.UninstallationInfo.AdditionalService, catalogIds);
				}
				
				combinedService.AdditionalUninstallationCharge = combinedService.UninstallationInfo.AdditionalCharge;
				combinedService.AmountUnInstallation = combinedService.UninstallationInfo.AdditionalServiceCount;


				if (parentService != null)
				{
					// Propagates the top-level ID downward. For example, under top bundle B (whose
					// own TopCombinedServiceId is empty) a child gets B.ID, and that child's
					// children also get B.ID.
					combinedService.TopCombinedServiceId = parentService.TopCombinedServiceId != Guid.Empty ? parentService.TopCombinedServiceId : parentService.ID;
				}

				// Only plain services are leaves; sets, bundles and groups are filled recursively
				// one level deeper before the child is attached.
				var reloadChildElements = combinedService.ServiceType != CombinedServiceType.Service;
				if (reloadChildElements)
				{
					FillCombinedServiceInfo(serviceElementsByObjId, servicesByFragmentId, combinedService, level + 1);
				}

				// A child is kept if restrictions are ignored, or if it does not consider catalog
				// audience, or if its catalog has a non-empty ID found in AllowedCatalogs. A
				// dropped child's subtree has already been built but is discarded with it.
				if (IgnoreCatalogRestricitions || !combinedService.ConsiderCatalogAudience || (combinedService.Catalog != null && combinedService.Catalog.Id != Guid.Empty && AllowedCatalogs.ToList().Contains(combinedService.Catalog.Id)))
				{
					parentService.ChildElements.Add(combinedService);
				}
			}
		}

		/// <summary>
		/// Builds install or uninstall data for a service from its charge type. A Payment charge
		/// keeps its amount only for the Price price type. An ExtraService charge copies the
		/// additional service detail, with price and charge zeroed unless the type is Price.
		/// </summary>
		private ServiceInstallationInfo FillInstallationInfo(ServiceInfo serviceInfo, ServicePriceType priceType, bool isInstall)
		{
			// For example, a ChargeInSet or Free price type makes isPriced false, so every charge
			// copied below becomes zero.
			bool isPriced = priceType == ServicePriceType.Price;

			var installInfo = new ServiceInstallationInfo
			{
				ChargeType = isInstall ? serviceInfo.ChargeType : serviceInfo.UninstallationChargeType,
			};

			// Charge types other than Payment and ExtraService leave the info with its charge type
			// only.
			if (installInfo.ChargeType == InstallationCharge.Payment)
			{
				if (LoadPrices)
				{
					decimal charge = isInstall
						                 ? serviceInfo.AdditionalInstallationCharge
						                 : serviceInfo.AdditionalUninstallationCharge;
					installInfo.AdditionalCharge = isPriced ? charge : decimal.Zero;
				}
			}
			else if (installInfo.ChargeType == InstallationCharge.ExtraService)
			{
				// The guard tests InstallationService in both modes; for uninstall,
				// UnInstallationService is then picked and checked separately.
				if (serviceInfo.InstallationService != null)
				{
					ServiceInfoDetail additionalService = isInstall ? serviceInfo.InstallationService : serviceInfo.UnInstallationService;
					if (additionalService != null)
					{
						installInfo.AdditionalServiceCount = isInstall
							? serviceInfo.AmountInstallation
							: serviceInfo.AmountUnInstallation;
						installInfo.AdditionalService = new ServiceInfoDetail {PricesHidden = !ShowPrices};
						// Copies the detail without prices; prices are copied below only when
						// LoadPrices is set.
						installInfo.AdditionalService.InitializeWithoutPrices(additionalService);
						if (LoadPrices)
						{
							installInfo.AdditionalService.Price = isPriced
									                                      ? additionalService.Price
									                                      : decimal.Zero;
							installInfo.AdditionalService.PriceCC = additionalService.PriceCC;
							installInfo.AdditionalService.PaymentCycle = additionalService.PaymentCycle;
							installInfo.AdditionalService.PaymentMethod = additionalService.PaymentMethod;
							installInfo.AdditionalService.PaymentCycleDisplayString = additionalService.PaymentCycleDisplayString;
							installInfo.AdditionalService.PaymentMethodDisplayString = additionalService.PaymentMethodDisplayString;
							installInfo.AdditionalCharge = isPriced ? additionalService.AdditionalInstallationCharge : decimal.Zero;
						}
					}
				}
			}
			return installInfo;
		}

		/// <summary>
		/// Builds the ASQL filter that selects relation rows under the given top combined services.
		/// Null or empty input returns an empty string; input with no combined IDs returns "1 = 2",
		/// which matches nothing.
		/// </summary>
		private static string GetAllServicesDataWhereExpression(CombinedServiceInfo[] combinedServices, out AsqlParameterCollection asqlParameters)
		{
			string where = string.Empty;
			asqlParameters = new AsqlParameterCollection();
			if (combinedServices == null || !combinedServices.Any())
				return where;
			// Plain services and empty IDs are excluded, because only combined services own
			// relation rows.
			Guid[] topServiceIDs = combinedServices
				                       .Where(s => s.ID != Guid.Empty && s.CombinedServiceType != CombinedServiceType.Service)
				                       .Select(s => s.ID)
				                       .ToArray();
			if (topServiceIDs.Any())
			{
				CombinedServiceType maxCombinedServiceType = MaxCombinedServiceType(combinedServices);
				// Matches rows whose container is a top ID, or whose container is a service placed
				// directly in a top ID. For anything other than a single bundle it also matches
				// rows one more nesting level down.
				var idConditions = new List<string>
					{
						"T(SPSArticleClassBase).[ID] IN (@IDs)",
						topServiceIDs.Length == 1 && maxCombinedServiceType == CombinedServiceType.Bundle
							? "T(SPSArticleClassBase).[ID] IN SUBQUERY(SPSArticleGroupClassArticle as artGroup1, artGroup1.Article.[ID], artGroup1.T(SPSArticleClassBase).[ID] IN (@IDs))"
							: "T(SPSArticleClassBase).[ID] IN SUBQUERY(SPSArticleGroupClassArticle as artGroup1, artGroup1.Article.[ID], artGroup1.T(SPSArticleClassBase).[ID] IN (@IDs) OR artGroup1.T(SPSArticleClassBase).[ID] IN SUBQUERY(SPSArticleGroupClassArticle as artGroup2, artGroup2.Article.[ID], artGroup2.T(SPSArticleClassBase).[ID] IN (@IDs)))"
					};
				// All conditions share the one @IDs parameter, bound to the array of top IDs.
				asqlParameters.Add("@IDs", topServiceIDs);
				where = "(" + string.Join(" OR ", idConditions) + ")";
			}
			else
			{
				where = "1 = 2";
			}
			return where;
		}

		/// <summary>
		/// Returns the highest combined type by enum value among the inputs, or Set when there are
		/// none.
		/// </summary>
		private static CombinedServiceType MaxCombinedServiceType(CombinedServiceInfo[] combinedServices)
		{
			CombinedServiceType maxCombinedServiceType = CombinedServiceType.Set;
			if (combinedServices != null && combinedServices.Any())
			{
				maxCombinedServiceType = combinedServices.Max(s => s.CombinedServiceType);
			}
			return maxCombinedServiceType;
		}

		/// <summary>
		/// Loads the relation rows under the top services, then every referenced service row in one
		/// query. It fills each found top service in place and builds its children. Templates whose
		/// service row is not found are left out of the result.
		/// </summary>
		private CombinedServiceInfo[] GetAllServicesData(CombinedServiceInfo[] topCombinedServices, string additionalWhere, CombinedServiceInfo serviceInfoTemplate, string currencyCode = null)
		{
			var resultCombinedServices = new List<CombinedServiceInfo>();
			var wheresList = new List<string>();
			var serviceElementsByObjId = new Dictionary<Guid, List<DataRow>>();
			var serviceIds = new List<Guid>();
			var foundObjects = new List<Guid>();
			var foundServiceIds = new List<Guid>();
			#region Load first level services
			// The relation query is skipped when every top is a plain service, since those have no
			// children.
			if (topCombinedServices.Any(s => s.CombinedServiceType != CombinedServiceType.Service))
			{
				// The aliases here (Article, SetPosition, SetName, ServiceOrder, FirstLevelItems,
				// FirstLevelItemsObjectId and others) are the column names read from the rows in
				// FillCombinedServiceInfo and below.
				var columnNames = new List<string>
					{
						@"ID, Hidden, AllowChangeQuantity, AdditionalCharge As Surcharge, PriceType, ConsiderServiceAudience, SetName.Position AS SetPosition, SetName, SetName.DisplayString AS SetNameDisplay,
				SetName.AlternativeSet AS IsAlternativeSet, SetName.UseDropdownToSelectOptions as UseDropdownToSelectOptions, SetName.CollapsedByDefault as CollapsedByDefault, TargetSourceType, IsPreselected,
				Article, Article.AdditionalInstallationService as AdditionalInstallationService, Article.AdditionalUninstallationService as AdditionalUninstallationService, T(SPSArticleClassBase).AdditionalInstallationService as CombinedInstallationService,
				T(SPSArticleClassBase).ID as FirstLevelItems, [Expression-ObjectId] as FirstLevelItemsObjectId,								
				ISNULL(IsMandatory, 0) As MandatoryOrder, Order as ServiceOrder"
					};
				var columnsToLoad = string.Join(",", columnNames);
				var sqlWheresList = new List<string>
					{
						"Article.ID IS NOT NULL"
					};
				if (!IgnoreServiceState)
				{
					sqlWheresList.Add(string.Format("Article.T(SpsCommonClassBase).State = {0}", ActiveObjectState));
				}

				string servicesWhere = GetAllServicesDataWhereExpression(topCombinedServices, out var asqlParameters);
				// An empty top filter becomes "1 = 2", so the load returns no rows instead of all
				// relations.
				sqlWheresList.Add(string.IsNullOrEmpty(servicesWhere) ? "1 = 2" : servicesWhere);
				if (!string.IsNullOrEmpty(additionalWhere))
				{
					sqlWheresList.Add(additionalWhere);
				}
				var fragment = new FragmentRequestBase(PortalConsts.ServiceSetRelationClassID, ColumnSelectOption.SelectSpecified, columnsToLoad);
				if (asqlParameters != null)
				{
					foreach (AsqlParameter parameter in asqlParameters)
					{
						fragment.AsqlParameters.Add(parameter);
					}
				}
				// All conditions must hold together: a non-null article, an active state when
				// required, membership under the tops, and any caller filter.
				fragment.Where = string.Join(" AND ", sqlWheresList);
				fragment.SuppressSecurityColumns = true;
				fragment.SuppressRecompile = DataLayerHelper.UseSuppressRecompile();
				fragment.Load();

				// Sorting by set position, set name, then service order fixes the order of rows in
				// each container's list, and so the order of ChildElements.
				DataRow[] firstLevelItems = fragment.DataSet.Tables[0].Select(string.Empty, "SetPosition ASC, SetName ASC, ServiceOrder ASC");
				// Guid values from these columns are gathered for the service load; DBNull values
				// fail the Guid type test and are skipped.
				var serviceIDs = new List<string> {"Article", "AdditionalInstallationService", "CombinedInstallationService", "FirstLevelItems"};
				if (!SkipLoadingUninstallServiceData)
					serviceIDs.Add("AdditionalUninstallationService");

				foreach (DataRow row in firstLevelItems)
				{
					foreach (var idColumn in serviceIDs)
					{
						var id = row[idColumn];
						if (id is Guid itemId && !serviceIds.Contains(itemId))
						{
							serviceIds.Add(itemId);
						}
					}
					var firstLevelItemsObjectId = (Guid) row["FirstLevelItemsObjectId"];
					if(!foundObjects.Contains(firstLevelItemsObjectId))
						foundObjects.Add(firstLevelItemsObjectId);

					// Rows are grouped by their container's object ID, which is the key
					// FillCombinedServiceInfo uses with the parent's ObjectID.
					if (!serviceElementsByObjId.TryGetValue(firstLevelItemsObjectId, out var rows))
					{
						rows = new List<DataRow>();
						serviceElementsByObjId.Add(firstLevelItemsObjectId, rows);
					}
					rows.Add(row);

					var firstLevelItemsId = (Guid) row["FirstLevelItems"];
					if (!foundServiceIds.Contains(firstLevelItemsId))
						foundServiceIds.Add(firstLevelItemsId);
				}

			}
			#endregion

			#region Create or collect combined service containers
			// Selects top services that had no relation rows, such as empty containers, plain
			// services or templates known only by ObjectID, and that have at least one identifier.
			// These are loaded by their own ID or object ID.
			var topCsServices = topCombinedServices.Where(cs => !foundServiceIds.Contains(cs.ID) && !foundObjects.Contains(cs.ObjectID) && (cs.ID != Guid.Empty || cs.ObjectID != Guid.Empty)).ToArray();
			var requiredCsIds = new List<Guid>();
			var requiredCsObjectsIds = new List<Guid>();
			if (topCsServices.Length > 0)
			{
				foreach (var cs in topCsServices)
				{
					if (cs.ID != Guid.Empty)
						requiredCsIds.Add(cs.ID);
					else
					requiredCsObjectsIds.Add(cs.ObjectID);
				}

				// Also loads the additional installation services of those tops, selected by top
				// ID or by object ID.
				wheresList.Add(
					"ID IN subquery(SPSArticleClassBase as A, A.AdditionalInstallationService, A.AdditionalInstallationService IS NOT NULL " +
					(requiredCsIds.Count > 0 ? AsqlHelper.BuildInCondition(" AND A.ID", requiredCsIds) : "") +
					(requiredCsObjectsIds.Count > 0 ? AsqlHelper.BuildInCondition(" AND A.[Expression-ObjectID]", requiredCsObjectsIds) : "") + ")");
				
			}
			#endregion

			// The tops' own IDs join the ID list, so their rows come back in the same query.
			serviceIds.AddRange(requiredCsIds);

			if (serviceIds.Count > 0)
			{
				wheresList.Add(AsqlHelper.BuildInCondition("ID", serviceIds));
			}
			if (requiredCsObjectsIds.Count > 0)
			{
				wheresList.Add(AsqlHelper.BuildInCondition("[Expression-ObjectID]", requiredCsObjectsIds));
			}

			// Nothing was found or requested, so an empty array is returned without querying
			// services.
			if (wheresList.Count == 0)
			{
				return resultCombinedServices.ToArray();
			}

			// The conditions are OR'ed, so a single load returns every service row needed for the
			// whole tree.
			DataRowCollection servicesData = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, GetServiceColumnsToLoad(string.Empty, string.Empty, LoadServicesDataOptions), string.Join(" OR ", wheresList)).Rows;
			var servicesById = new Dictionary<Guid, DataRow>();
			var servicesByObjId = new Dictionary<Guid, DataRow>();
			foreach (DataRow row in servicesData)
			{
				// Dictionary.Add throws if the same ServiceID or ServiceObjectID appears in two
				// rows.
				servicesById.Add((Guid)row["ServiceID"], row);
				servicesByObjId.Add((Guid)row["ServiceObjectID"], row);
			}

			// Each top service is looked up by ID when it has one, otherwise by ObjectID.
			foreach (CombinedServiceInfo topCombinedService in topCombinedServices)
			{
				DataRow dataRow;
				if (topCombinedService.ID != Guid.Empty)
				{
					servicesById.TryGetValue(topCombinedService.ID, out dataRow);
				}
				else
				{
					servicesByObjId.TryGetValue(topCombinedService.ObjectID, out dataRow);
				}
				
				if (dataRow == null)
					continue;
				// The template object itself is filled and returned; no copy is made.
				resultCombinedServices.Add(topCombinedService);
				topCombinedService.PricesHidden = !ShowPrices;
				ServiceHelper.FillServiceInfoFromDataRow(topCombinedService, dataRow, string.Empty, LoadPrices);
				// A template overrides the loaded payment cycle and method.
				if (serviceInfoTemplate != null && LoadPrices)
				{
					topCombinedService.PaymentCycle = serviceInfoTemplate.PaymentCycle;
					topCombinedService.PaymentMethod = serviceInfoTemplate.PaymentMethod;
				}

				topCombinedService.InstallationService = new ServiceInfoDetail();
				if (topCombinedService.AdditionalInstallationService != Guid.Empty)
				{
					ServiceHelper.FillServiceInfoFromDataRow(topCombinedService.InstallationService,
					                                         servicesById[topCombinedService.AdditionalInstallationService],
					                                         string.Empty,
					                                         LoadPrices);
				}
				// Top services are priced against all allowed catalogs, while their installation
				// services below are priced against the top's own catalog only.
				if (LoadPrices)
					CatalogPortfolio.AdjustServicePrices(topCombinedService, AllowedCatalogs);
				// installation service data
				topCombinedService.InstallationInfo = FillInstallationInfo(topCombinedService, ServicePriceType.Price, true);
				// The top uses the Price price type in FillInstallationInfo, so its installation
				// charges are never zeroed there.
				topCombinedService.ChargeType = topCombinedService.InstallationInfo.ChargeType;
				if (LoadPrices)
				{
					topCombinedService.AdditionalInstallationCharge = topCombinedService.InstallationInfo.AdditionalCharge;
				}
				topCombinedService.AmountInstallation = topCombinedService.InstallationInfo.AdditionalServiceCount;
				// InstallationService is replaced by the info's copy, which is null unless the
				// charge type is ExtraService with a detail.
				topCombinedService.InstallationService = topCombinedService.InstallationInfo.AdditionalService;
				if (topCombinedService.InstallationInfo.AdditionalService != null)
				{
					topCombinedService.AdditionalServiceAmount = topCombinedService.InstallationInfo.AdditionalService.Price;
				}
				
				// Writes the service-level charge back into the info when prices are loaded,
				// keeping the two in step.
				if (topCombinedService.InstallationInfo != null)
				{
					if (LoadPrices)
					{
						topCombinedService.InstallationInfo.AdditionalCharge = topCombinedService.AdditionalInstallationCharge;
					}
					topCombinedService.InstallationChargeType = topCombinedService.InstallationInfo.ChargeType;
					if (topCombinedService.InstallationInfo.AdditionalService != null && LoadPrices)
						CatalogPortfolio.AdjustServicePrices(topCombinedService.InstallationService, topCombinedService.Catalog != null ? new[] { topCombinedService.Catalog.Id } : new Guid[0]);
				}
				// UninstallationInfo is not assigned in this method, so this block runs only when
				// it was already set on the object.
				if (topCombinedService.UninstallationInfo != null)
				{
					if (LoadPrices)
					{
						topCombinedService.UninstallationInfo.AdditionalCharge = topCombinedService.AdditionalUninstallationCharge;
					}
					topCombinedService.UninstallationChargeType = topCombinedService.UninstallationInfo.ChargeType;
					if (topCombinedService.UninstallationInfo.AdditionalService != null && LoadPrices)
						CatalogPortfolio.AdjustServicePrices(topCombinedService.UnInstallationService, topCombinedService.Catalog != null ? new[] { topCombinedService.Catalog.Id } : new Guid[0]);
				}
				// Children of a top service start at nesting level 1; the top itself keeps the
				// level from its template.
				FillCombinedServiceInfo(serviceElementsByObjId, servicesById, topCombinedService, 1);
			}

			return resultCombinedServices.ToArray();
		}

		/// <summary>
		/// Returns a column list for the service query, built from the enabled column groups. {0}
		/// is a path prefixed to each source column and {1} is a prefix for each alias. For
		/// example, path "Article." and prefix "A_" give "Article.Name as A_ServiceName".
		/// </summary>
		private static string GetServiceColumnsToLoad(string path, string prefix, CombinedServiceBuilderServiceInfoLoadOptions loadColumnsOptions)
		{
			string localizedStringsPart = @"
				{0}Name as {1}ServiceName,
				ISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,
				{0}SSPDescription as {1}SSPDescription, 
				{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,
				{0}TargetType.DisplayString as {1}TargetTypeDisplayString,
				{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,
				{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,
				{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString, 
				{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,
				{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,
				{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString";

			// The state and type parts are separate, so they can be loaded without the full base
			// data.
			string servicestatePart = @"{0}T(SPSCommonClassBase).State as {1}ServiceState";

			string servicetypePart = @"{0}T(SPSCommonClassBase).TypeId as {1}ServiceTypeId";


			var columnList = new List<string>();
			if (loadColumnsOptions.LoadBaseData)
			{
				columnList.Add(
				   @"
				{0}ID As {1}ServiceID, 
				{0}[Expression-ObjectID] As {1}ServiceObjectID, 
				{0}ArticleID as {1}ServiceNumber, 
				{0}SSPImagePath As {1}PortalImagePath, 
				{0}SSPIconPath As {1}PortalIconPath, 
				{0}CreateMultipleBookings as {1}CreateMultipleBookings, 
				{0}AllowIdenticalInstances as {1}AllowIdenticalInstances, 
				{0}TargetType as {1}TargetType,
				{0}PaymentCycle As {1}PaymentCycle,
				{0}PaymentMethod As {1}PaymentMethod,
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
				{0}SSPFormIsOptional as {1}SSPFormIsOptional,
				{0}Software as {1}SoftwareID,
				{0}ServiceType as {1}ServiceType,
				{0}UninstallationMode as {1}UninstallationMode,
				{0}RepairMode as {1}RepairMode,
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
				CASE WHEN EXISTS(SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1, R1.id, base.{0}ID = R1.RequiredServices)) THEN 1 ELSE 0 END	AS {1}HasRequiredServices,
				{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,
				{0}ServiceFormMode as {1}ServiceFormMode");
			}
			if (loadColumnsOptions.LoadState)
			{
				columnList.Add(servicestatePart);
			}
			if (loadColumnsOptions.LoadType)
			{
				columnList.Add(servicetypePart);
			}
			if (loadColumnsOptions.LoadLocalizedStrings)
			{
				columnList.Add(localizedStringsPart);
			}
			// The groups are joined first and then formatted once, so every group gets the same
			// path and prefix.
			return string.Format(string.Join(",", columnList), path, prefix);
		}
		#endregion
	}
}
