/*
 * Serves catalog requests through two back ends resolved at construction, a legacy portal catalog
 * service and a service catalog portfolio, plus a few local steps. Most methods forward to one of
 * these two. GetServiceFormUri builds form links from the global alerting configuration, and
 * GetServicesFiltered keeps only services whose prerequisites the recipient meets.
 * CreateCatalogItems groups items by catalog and adds one fragment row per item, level 1 before
 * level 2. It then updates each catalog object and clears the catalog cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;
using CatalogItem = Valnonex.ServiceCatalog.Contracts.DataContracts.CatalogItem;

namespace Valnonex.Portal.BizLayer.Services
{
	public class CatalogService : Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogService
	{
		/// <summary>
		/// Messages are logged under the CatalogItemImportHelper type, not this class.
		/// </summary>
		private static readonly ILog Log = LogFactory.GetLog(typeof(CatalogItemImportHelper));

		protected talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogService LegacyCatalogService { get; }

		public IServiceCatalogPortfolio Portfolio { get; }

		public CatalogService()
		{
			// Both dependencies are resolved once, at construction, so the service locator must
			// already have registrations for them when this service is created.
			LegacyCatalogService = ServiceLocator.Current.GetInstance<talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogService>();
			Portfolio = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
		}

	    /// <summary>
	    /// The URL is SuiteUuxUrl + "/app-" + application name (default ServiceCatalog) +
	    /// "/notSet/" plus an operation segment; e.g. Create with EntityName X gives
	    /// {SuiteUuxUrl}/app-ServiceCatalog/notSet/create-object/X?view-options={"embedded":true}.
	    /// The switch is case-sensitive, and any other OperationType, including null, returns null.
	    /// </summary>
	    public string GetServiceFormUri(ServiceFormUriRequest options)
		{
			var globalConfig = GlobalConfigurationProvider.Instance.GlobalConfiguration;
			var alertingConfiguration = globalConfig.AlertingConfiguration;
			var archived = options.Archived ? "1" : "0";
			var appName = options.ApplicationName ?? "ServiceCatalog";
			var urlBase = alertingConfiguration.SuiteUuxUrl + "/app-" + appName + "/notSet/";
			switch (options.OperationType)
			{
				case "Read":
					// An empty WidgetId leaves the last path segment empty, so the Read URL ends
					// in /{archived}/?view-options=...; the doubled braces in the interpolated
					// string produce literal braces.
					var widgetIdStr = options.WidgetId.Equals(Guid.Empty) ? "" : options.WidgetId.ToString();
					return $"{urlBase}preview-object/{options.EntityName}/{options.FormObjectId}/{archived}/{widgetIdStr}?view-options={{\"embedded\":true}}";
				case "Create":
					return $"{urlBase}create-object/{options.EntityName}?view-options={{\"embedded\":true}}";
				case "Modify":
					return $"{urlBase}edit-object/{options.EntityName}/{options.FormObjectId}?{"view-options={\"embedded\":true}"}";
			}
			return null;
		}

		public ServiceData[] GetAvailableServices(string searchCriteria)
		{
			return LegacyCatalogService.GetAvailableServices(searchCriteria);
		}

		public ServiceInfoDetail GetServiceDetails(ServiceRequestInfo serviceRequest)
		{
			return Portfolio.GetServiceDetails(serviceRequest, serviceRequest.CalledFromConsole);
		}

		public ServiceData[] GetServicesFiltered(Guid recipientId, Guid catalogId, int catalogSelectionMode, string where = null)
		{
			var request = new ServicesSearchRequest
			{
				UserIDs = new[] { recipientId },
				CatalogId = catalogId,
				CatalogSelectionMode = catalogSelectionMode,
				WhereExpression = where
			};

			var response = GetServices(request);

			// If the response has no Services array, the null-conditional skips both Where and
			// ToArray, services is null and an empty array is returned instead.
			var services = response.Services
				?.Where(serviceData => serviceData.RecipientMeetPrerequisites(recipientId))
				.ToArray();

			return services ?? new ServiceData[0];
		}

		public OrderPricingDetails GetOrderPricing(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos)
		{
			return Portfolio.GetOrderPricing(orderInfo, bookingInfos);
		}

		public ServiceInfoDetail GetServiceDetails(string serviceId)
		{
			// Guid.Empty is the fallback given to ParseGuid, and unlike the request overload this
			// always passes false for the console flag.
			var request = new ServiceRequestInfo { ServiceId = ConvertHelper.ParseGuid(serviceId, Guid.Empty) };
			return Portfolio.GetServiceDetails(request, false);
		}

		public ServicesSearchResponse GetServices(ServicesSearchRequest request)
		{
			return LegacyCatalogService.GetServices(request);
		}

		public ServiceData[] GetServicesPreview(ServicesPreviewInfo previewInfo)
		{
			return Portfolio.GetServicesPreview(previewInfo);
		}

	    public ServiceInfoDetail GetServiceDetailsPreview(ServiceDetailsPreviewInfo previewInfo)
		{
			return Portfolio.GetServiceDetailsPreview(previewInfo);
		}

		public CatalogCategoryResponse GetUserCategories()
		{
			return LegacyCatalogService.GetUserCategories();
		}

		public CatalogInfo[] GetUserCatalogs(string userIDs)
		{
			return LegacyCatalogService.GetUserCatalogs(userIDs);
		}

		public void UpdateCatalogCurrency(UpdateCatalogInfo updateInfo)
		{
			LegacyCatalogService.UpdateCatalogCurrency(updateInfo);
		}

		public void CreateCatalogItems(CatalogItem[] catalogItems){
			if (catalogItems == null) return;
			var allCatalogIds = catalogItems.Select(ci => ci.CatalogId).Distinct();
			Exception failure = null;
			foreach (var catalogObjectId in allCatalogIds)
			{
				// A failure in one catalog is logged, and the other catalogs are still processed;
				// the first failure is then rethrown to the caller.
				try
				{
					AddItemsToCatalog(catalogItems, catalogObjectId);
				}
				catch (Exception exception)
				{
					Log.Error("Error creating catalog items", exception);
					failure = failure ?? exception;
				}
			}
			// Capture(...).Throw() rethrows the first exception with its original stack trace;
			// catalogs that succeeded, before or after it, stay updated.
			if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
		}

		private void AddItemsToCatalog(IEnumerable<CatalogItem> catalogItems, Guid catalogObjectId)
		{
			// Only this catalog's items are used; if there are none, the catalog object is not
			// even loaded.
			var filteredCatalogItems = catalogItems.Where(item => item.CatalogId.Equals(catalogObjectId)).ToList();
			if (filteredCatalogItems.Count == 0) return;
			var spsCatalog = ObjectRequest.GetSPSObject(PortalConsts.PortfolioTypeId, catalogObjectId);
			// Each distinct GroupId among level-1 items gets one new Guid; e.g. three level-1
			// items in group G yield a single entry G → new Guid, and Distinct keeps ToDictionary
			// from throwing on the repeated key. Items with an empty GroupId get no entry.
			var upLevels = filteredCatalogItems
				.Where(ci => ci.Level == 1 && !ci.GroupId.Equals(Guid.Empty))
				.Select(ci => ci.GroupId).Distinct().ToDictionary(ci => ci, ci => Guid.NewGuid());
			// Ordering by Level adds level-1 rows before the level-2 rows that reference their
			// generated Guid.
			foreach (var catalogItem in filteredCatalogItems.OrderBy(ci => ci.Level)) {
				AddItemToCatalog(spsCatalog, catalogItem, upLevels);
			}

			// Update runs once per catalog after all rows are added, so if any AddItemToCatalog
			// throws, this catalog is neither updated nor followed by a cache clear.
			spsCatalog.Update();
			ClearCatalogsCache();
		}

		private static void AddItemToCatalog(SPSObject spsCatalog, CatalogItem item, IReadOnlyDictionary<Guid, Guid> upLevels)
		{
			// A level-1 item in a mapped group passes the generated Guid to CreateFragment;
			// level-2 items of the same group get that same Guid as Parent below, which ties them
			// together.
			var row = item.Level == 1 && upLevels.ContainsKey(item.GroupId) ?
				spsCatalog.CreateFragment("SVCPortfolioClassServiceItem", upLevels[item.GroupId]) :
				spsCatalog.CreateFragment("SVCPortfolioClassServiceItem");
			
			row["Service"] = item.ServiceId;
			row["Visible"] = item.Visible;
			row["CustomPrice"] = item.CustomPrice;

			if (item.ServiceGroup != null && item.ServiceGroup != Guid.Empty)
			{
				row["ServiceGroup"] = item.ServiceGroup;
			}

			// The catalog currency is read for every item from the SPSPortfolioClassbase part;
			// HandleCustomPrice falls back to the item's own code when no currency comes back.
			var currencyId = ConvertHelper.ParseGuid(spsCatalog["SPSPortfolioClassbase"]["Currency"], Guid.Empty);

            var catalogCurrency = CurrencyHelper.GetActiveCurrencyById(currencyId);

		    // An explicit Parent always wins; without one, only a level-2 item in a mapped group
		    // gets a Parent, and every other item keeps none.
		    if (item.Parent == null || item.Parent == Guid.Empty)
		    {
		        if (item.Level == 2 && upLevels.ContainsKey(item.GroupId))
		        {
		            row["Parent"] = upLevels[item.GroupId];
		        }
		    }
		    else
		    {
                row["Parent"] = item.Parent;
		    }

			if (item.CustomPrice)
			{
				HandleCustomPrice(item, row, catalogCurrency);
			}
			else
			{
				ClearCatalogItemTopLevel(row);
				ClearCatalogItemBottomLevel(row);
			}
			spsCatalog.AddFragment("SVCPortfolioClassServiceItem", row);
		}

		/// <summary>
		/// Each charge pair is copied only when its currency code string is non-empty, and then the
		/// level decides which fields survive. E.g. a level-2 item with AmountCc EUR and Amount 10
		/// gets both written, then ClearCatalogItemTopLevel resets them to DBNull, while a level-1
		/// item loses ChargeInSet and PaymentInSet instead. Level 0 or below matches neither branch
		/// and keeps all copied fields.
		/// </summary>
		private static void HandleCustomPrice(CatalogItem item, DataRow row, Currency catalogCurrency)
		{
			if (!string.IsNullOrEmpty(item.AmountCc))
			{
				row["Amount__CC"] = item.AmountCc;
				row["Amount"] = item.Amount;
			}

			if (!string.IsNullOrEmpty(item.InstallationChargeCc))
			{
				row["InstallationCharge__CC"] = item.InstallationChargeCc;
				row["InstallationCharge"] = item.InstallationCharge;
			}

			if (!string.IsNullOrEmpty(item.RepairChargeCc))
			{
				row["RepairCharge__CC"] = item.RepairChargeCc;
				row["RepairCharge"] = item.RepairCharge;
			}

			if (!string.IsNullOrEmpty(item.UninstallationChargeCc))
			{
				row["UninstallationCharge__CC"] = item.UninstallationChargeCc;
				row["UninstallationCharge"] = item.UninstallationCharge;
			}

			if (item.ChargeInSet > 0)
			{
				// The catalog's active currency code takes precedence over the item's
				// ChargeInSetCc whenever one was found.
				row["ChargeInSet__CC"] = catalogCurrency != null ? catalogCurrency.CurrencyCode : item.ChargeInSetCc;
				row["ChargeInSet"] = item.ChargeInSet;
			}

			if (item.Level > 1)
			{
				ClearCatalogItemTopLevel(row);
				// A PaymentInSet of zero or less is stored as DBNull; the object cast lets both
				// ternary branches share a type.
				row["PaymentInSet"] = item.PaymentInSet > 0 ? (int) item.PaymentInSet : (object) DBNull.Value;
			}

			if (item.Level == 1)
			{
				ClearCatalogItemBottomLevel(row);
				row["PaymentCycle"] = (int) item.PaymentCycle;
				row["PaymentMethod"] = (int) item.PaymentMethod;
			}
		}

		public void UpdateCatalogsRanking(Guid[] catalogsId)
		{
			LegacyCatalogService.UpdateCatalogsRanking(catalogsId);
		}

		public void ClearCatalogsCache()
		{
			LegacyCatalogService.ClearCatalogsCache();
		}

		public Guid CopyCatalog(CopyCatalogInfo catalogInfo)
		{
			return LegacyCatalogService.CopyCatalog(catalogInfo);
		}

		public Stream PrepareCatalogItemsTemplate()
		{
			return LegacyCatalogService.PrepareCatalogItemsTemplate();
		}

		public Stream ExportCatalogItems(Guid[] catalogObjectIDs)
		{
			return LegacyCatalogService.ExportCatalogItems(catalogObjectIDs);
		}

		public CatalogItemImportResult ImportCatalogItems(Stream xlStream)
		{
			return LegacyCatalogService.ImportCatalogItems(xlStream);
		}

		/// <summary>
		/// Bottom-level fields are the set charge and PaymentInSet; the top-level fields below are
		/// the four charge pairs plus PaymentCycle and PaymentMethod.
		/// </summary>
		private static void ClearCatalogItemBottomLevel(DataRow catalogItem)
		{
			catalogItem["ChargeInSet__CC"] = DBNull.Value;
			catalogItem["ChargeInSet"] = DBNull.Value;
			catalogItem["PaymentInSet"] = DBNull.Value;
		}

		private static void ClearCatalogItemTopLevel(DataRow catalogItem)
		{
			catalogItem["Amount__CC"] = DBNull.Value;
			catalogItem["Amount"] = DBNull.Value;
			catalogItem["InstallationCharge__CC"] = DBNull.Value;
			catalogItem["InstallationCharge"] = DBNull.Value;
			catalogItem["RepairCharge__CC"] = DBNull.Value;
			catalogItem["RepairCharge"] = DBNull.Value;
			catalogItem["UninstallationCharge__CC"] = DBNull.Value;
			catalogItem["UninstallationCharge"] = DBNull.Value;
			catalogItem["PaymentCycle"] = DBNull.Value;
			catalogItem["PaymentMethod"] = DBNull.Value;
		}

		public OrderCostsInfo GetCombinedServiceCosts(GetCombinedServiceCostsInfo getCostsInfo)
		{
			// Cost totals and exchange rates come from static helpers rather than either resolved
			// back end.
			return CombinedServiceCosts.CalculateServicesTotal(getCostsInfo);
		}

		public ExchangeRateInfo GetCurrencyRate(string targetCurrencyCode, string sourceCurrencyCode)
		{
			return CurrencyHelper.GetCurrencyRate(targetCurrencyCode, sourceCurrencyCode);
		}
	}
}
