using System;
using System.IO;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;

namespace Valnonex.ServiceCatalog.Contracts.ServiceContracts
{
    /// <summary>
    /// The catalog service as the portal's REST clients call it; implemented by
    /// Valnonex.Portal.BizLayer.Services.CatalogService. (Kept beside the portal data contracts it
    /// returns, so it stands here and not with the rest of this namespace in
    /// Valnonex.Contracts.Platform.)
    /// </summary>
    public interface ICatalogService
    {
        ServiceInfoDetail GetServiceDetails(ServiceRequestInfo serviceRequest);
        ServiceData[] GetServicesFiltered(Guid recipientId, Guid catalogId, int catalogSelectionMode, string where = null);
        OrderPricingDetails GetOrderPricing(OrderInfo orderInfo, ServiceBookingInfo[] bookingInfos);
        ServiceInfoDetail GetServiceDetails(string serviceId);
        ServicesSearchResponse GetServices(ServicesSearchRequest request);
        ServiceData[] GetServicesPreview(ServicesPreviewInfo previewInfo);
        ServiceInfoDetail GetServiceDetailsPreview(ServiceDetailsPreviewInfo previewInfo);
        CatalogCategoryResponse GetUserCategories();
        CatalogInfo[] GetUserCatalogs(string userIDs);
        void UpdateCatalogCurrency(UpdateCatalogInfo updateInfo);
        void CreateCatalogItems(CatalogItem[] catalogItems);
        void UpdateCatalogsRanking(Guid[] catalogsId);
        void ClearCatalogsCache();
        Guid CopyCatalog(CopyCatalogInfo catalogInfo);
        Stream PrepareCatalogItemsTemplate();
        Stream ExportCatalogItems(Guid[] catalogObjectIDs);
        CatalogItemImportResult ImportCatalogItems(Stream xlStream);
        OrderCostsInfo GetCombinedServiceCosts(GetCombinedServiceCostsInfo getCostsInfo);
        ExchangeRateInfo GetCurrencyRate(string targetCurrencyCode, string sourceCurrencyCode);
    }
}
