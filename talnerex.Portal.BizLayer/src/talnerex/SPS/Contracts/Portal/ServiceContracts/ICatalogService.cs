/*
 * Declares the catalog operations as a contract: lookups return service and catalog data,
 * maintenance calls change currency, ranking and cache or copy a catalog, and catalog items move
 * as streams, with a template and an export produced as streams and an import read from one into a
 * CatalogItemImportResult.
 */
using System;
using System.IO;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// The portal's catalog operations (services, categories, catalogs, catalog items import and
    /// export); implemented by talnerex.Portal.BizLayer.Services.CatalogService.
    /// </summary>
    public interface ICatalogService
    {
        ServiceData[] GetAvailableServices(string searchCriteria);
        ServicesSearchResponse GetServices(ServicesSearchRequest request);
        ServiceInfoDetail GetServiceDetails(string serviceId);
        CatalogCategoryResponse GetUserCategories();
        CatalogInfo[] GetUserCatalogs(string userIDs);
        void UpdateCatalogCurrency(UpdateCatalogInfo request);
        void UpdateCatalogsRanking(Guid[] catalogsId);
        void ClearCatalogsCache();
        /// <summary>
        /// Takes no arguments, so the template stream it returns cannot depend on any particular
        /// catalog.
        /// </summary>
        Stream PrepareCatalogItemsTemplate();
        Stream ExportCatalogItems(Guid[] catalogObjectIDs);
        CatalogItemImportResult ImportCatalogItems(Stream xlStream);
        Guid CopyCatalog(CopyCatalogInfo copyCatalogInfo);
    }
}
