/*
 * Declares the contract for catalog and portfolio lookups: catalogs of users, service search,
 * details, previews, order pricing and price adjustment, plus clearing a catalog cache. Several
 * calls take the allowed catalog IDs as input, and these can come from GetUserCatalogIDs.
 */
using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// The service catalog portfolio (catalogs, their services and prices) as the order, cart and
	/// catalog components resolve it from the container; implemented by Portfolio.
	/// </summary>
	public interface IServiceCatalogPortfolio
	{
		void ClearCatalogsCache();

		ServicesSearchResponse GetServices(ServicesSearchRequest request);

		ServiceInfoDetail GetServiceDetailsPreview(ServiceDetailsPreviewInfo previewInfo);

		OrderPricingDetails GetOrderPricing(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos);

		ServiceInfoDetail GetServiceDetails(ServiceRequestInfo serviceRequest, bool includeAlreadyOrderedRequired = false);

		/// <summary>
		/// Same as the overload above, but the caller passes the catalogs the user may see.
		/// </summary>
		ServiceInfoDetail GetServiceDetails(ServiceRequestInfo serviceRequest, Guid[] catalogsAllowedForUser, bool includeAlreadyOrderedRequired = false);

		void InitRequiredServices(Guid[] userIDs, IReadOnlyDictionary<Guid, ServiceInfo> collectedServices, Guid[] catalogsAllowedForUser, bool loadAllRequired, bool includeAlreadyOrderedRequired = false, string currencyCode = null);

		CatalogInfo[] GetUserCatalogs(Guid[] userIDs);

		Guid[] GetUserCatalogIDs(Guid[] userIDs);

		/// <summary>
		/// Returns a bool; parentServiceData, the skip flags and the target currency are optional.
		/// </summary>
		bool AdjustServicePrices(IServicePriceData serviceData, Guid[] allowedCatalogs, IServicePriceData parentServiceData = null, bool skipCatalogItemVisibilityCheck = false, bool skipServiceGroup = false, string targetCurrencyCode = null);

		ServiceData[] GetServicesPreview(ServicesPreviewInfo previewInfo);

		CatalogInfo GetCatalog(Guid id, bool idIsObjectId = false);

		/// <summary>
		/// The catalog where the item was found is returned through suitableCatalog, next to the
		/// item itself.
		/// </summary>
		CatalogPortfolioItemInfo GetCatalogPortfolioItem(Guid serviceId, Guid[] allowedCatalogs, IServicePriceData parentServiceData, bool skipVisibilityCheck, out CatalogPortfolioInfo suitableCatalog, Guid serviceGroupId);

		CatalogInfo ConvertCatalogPortfolioToCatalogInfo(CatalogPortfolioInfo catalogPortfolio, CatalogPortfolioItemInfo item);
	}
}
