/*
 * Implements the portal's catalog service. Searches, service details and user catalogs go through
 * a portfolio object created in the constructor, and user categories go through a category service
 * resolved at call time. Currency changes, ranking reorders and catalog copies are written to the
 * data store with query commands and direct SQL. Copying a catalog clones the stored portfolio,
 * saves it, then passes the copy through the same currency-update routine that
 * UpdateCatalogCurrency uses. Public update methods pass true to the internal variants so the
 * catalog cache is cleared. Excel template, export and import calls are handed to an import
 * helper.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Newtonsoft.Json;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Security;
using static talnerex.SPS.Utility.ObjectParseExtensions;

namespace talnerex.Portal.BizLayer.Services
{
    public class CatalogService : ICatalogService
    {
        /// <summary>
        /// Set once in the constructor; every search, detail, user-catalog and cache-clearing call
        /// in this class goes through this instance.
        /// </summary>
        public IServiceCatalogPortfolio Portfolio { get; }

        public CatalogService()
        {
            Portfolio = new Portfolio();
        }

        public ServiceData[] GetAvailableServices(string searchCriteria)
        {
            // Builds a request carrying only the search text and returns just the Services array
            // of the response.
            return GetServices(new ServicesSearchRequest { SearchCriteria = searchCriteria }).Services;
        }

        public ServicesSearchResponse GetServices(ServicesSearchRequest request)
        {
            return Portfolio.GetServices(request);
        }

        public ServiceInfoDetail GetServiceDetails(string serviceId)
        {
            // The parse receives Guid.Empty as its fallback value for a serviceId string that is
            // not a GUID.
            var requestInfo = new ServiceRequestInfo
            {
                ServiceId = ConvertHelper.ParseGuid(serviceId, Guid.Empty)
            };
            return Portfolio.GetServiceDetails(requestInfo, false);
        }

        public CatalogCategoryResponse GetUserCategories()
        {
            var serviceCatalogCategory = ServiceLocator.Current.GetInstance<IServiceCatalogCategory>();
            // The user fragment of the current interactive principal selects the categories, so
            // the result depends on who is signed in.
            return serviceCatalogCategory.GetUserCategories(SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);
        }

        public CatalogInfo[] GetUserCatalogs(string userIDs)
        {
            // userIDs must be a JSON array of GUID strings, such as a serialized Guid[], or
            // deserialization fails before the portfolio is asked.
            Guid[] users = JsonConvert.DeserializeObject<Guid[]>(userIDs);
            return Portfolio.GetUserCatalogs(users);
        }

        public void UpdateCatalogCurrency(UpdateCatalogInfo request)
        {
            UpdateCatalogCurrencyInternal(request, true);
        }

        /// <summary>
        /// A null request does nothing. Otherwise the portfolio's currency is replaced and its
        /// service items are re-tagged with the new currency code, and optionally repriced. When
        /// clearCache is true, the cache is then cleared.
        /// </summary>
        private void UpdateCatalogCurrencyInternal(UpdateCatalogInfo request, bool clearCache)
        {
            if (request != null)
            {
                // Loads one row with two codes: SourceCode is the code of the portfolio's current
                // currency, and TargetSource is the code of the currency id given in the request.
                DataTable catalogInfoCursor = FragmentRequestBase.SimpleLoad(PortalConsts.SpsPortfolioClassBaseId,
                       "subquery(SPSCurrencyClassBase as cr, cr.CurrencyCode, cr.ID = base.Currency) as SourceCode, " +
                       string.Format("subquery(SPSCurrencyClassBase as cr, cr.CurrencyCode, cr.ID = '{0}') as TargetSource", request.Currency),
                       string.Format("ID = '{0}'", request.PortfolioFragmentId));

                // If no portfolio matches the fragment id, nothing is written and the cache is not
                // cleared.
                if (catalogInfoCursor.Rows.Count > 0)
                {
                    // Both codes are read before the portfolio's Currency is overwritten, so
                    // SourceCode still holds the old currency. Single quotes are doubled because
                    // the codes are placed inside SQL string literals below.
                    var sourceCurrencyCode = ((string)catalogInfoCursor.Rows[0]["SourceCode"]).Replace("'", "''");
                    var targetCurrencyCode = ((string)catalogInfoCursor.Rows[0]["TargetSource"]).Replace("'", "''");

                    new UpdateQueryCommand(PortalConsts.SpsPortfolioClassBaseId,
                        "Currency",
                        $"'{request.Currency}' as Currency",
                        $"ID = '{request.PortfolioFragmentId}'").Execute();

                    // Obtains the current currency value and conver it to new value and to amount__cc and UpdateSVCPortfolioClassServiceItem
                    if (request.ReCalculateAmount)
                    {
                        // Multiplies each item price by the rate returned by
                        // GET_CurrencyExchangeRate(target, source, now) and sets each matching
                        // __CC column to the target code. For example, an Amount of 100 with a
                        // rate of 0.9 becomes 90. Items are chosen by a UsedInTypeSPSPortfolioType
                        // equal to the portfolio's.
                        var cmd = $@"
								update pfi
								set pfi.Amount = pfi.Amount * spred,
									pfi.Amount__CC = '{targetCurrencyCode}',
									pfi.ChargeInSet = pfi.ChargeInSet * spred,
									pfi.ChargeInSet__CC = '{targetCurrencyCode}',
									pfi.InstallationCharge = pfi.InstallationCharge * spred,
									pfi.InstallationCharge__CC = '{targetCurrencyCode}',
									pfi.UninstallationCharge = pfi.UninstallationCharge * spred,
									pfi.UninstallationCharge__CC = '{targetCurrencyCode}',
									pfi.RepairCharge = pfi.RepairCharge * spred,
									pfi.RepairCharge__CC = '{targetCurrencyCode}' 
								from SVCPortfolioClassServiceItem pfi
								join SPSPortfolioClassBase pf on pf.UsedInTypeSPSPortfolioType = pfi.UsedInTypeSPSPortfolioType
								cross apply (select dbo.GET_CurrencyExchangeRate('{targetCurrencyCode}', '{sourceCurrencyCode}', getdate())) x(spred)
								where pf.ID = '{request.PortfolioFragmentId}'";
                        DirectDbCommand.ExecuteNonQuery(cmd);
                    }
                    else
                    {
                        // Without recalculation only the five currency-code columns change, so an
                        // Amount of 100 stays 100 but is labelled with the new code.
                        new UpdateQueryCommand(PortalConsts.SVCPortfolioClassServiceItemId, "Amount__CC, ChargeInSet__CC, InstallationCharge__CC, UninstallationCharge__CC, RepairCharge__CC",
                            $"'{targetCurrencyCode}' as Amount__CC, '{targetCurrencyCode}' as ChargeInSet__CC, " +
                            $"'{targetCurrencyCode}' as InstallationCharge__CC, '{targetCurrencyCode}' as UninstallationCharge__CC, '{targetCurrencyCode}' as RepairCharge__CC",
                            $"T(SPSPortfolioClassbase).ID = '{request.PortfolioFragmentId}'"
                            ).Execute();
                    }

                    if (clearCache)
                    {
                        Utility.Common.ClearCatalogCache();
                    }
                }
            }
        }

        public void UpdateCatalogsRanking(Guid[] catalogsId)
        {
            UpdateCatalogsRankingInternal(catalogsId, true);
        }

        /// <summary>
        /// A catalog's ranking is its position in the array plus one. For example, [A, B, C] gives
        /// A=1, B=2, C=3. Catalogs not in the array keep their ranking, and an empty array writes
        /// nothing.
        /// </summary>
        private static void UpdateCatalogsRankingInternal(Guid[] catalogsId, bool clearCache)
        {
            Guid classId = SPSDataEngineSchemaReader.ClassGetIDFromName(PortalConsts.CatalogClassName);
            for (int i = 0; i < catalogsId.Length; i++)
            {
                Guid catalogId = catalogsId[i];
                int newRanking = i + 1;
                UpdateQueryCommand updateCatalogRankingCommand = new UpdateQueryCommand(
					classId,
                    "Ranking",
                    $"{newRanking} AS {"Ranking"}",
                    $"ID = '{catalogId}'");
                updateCatalogRankingCommand.Execute();

                // This check runs inside the loop, so with the flag set the cache is cleared once
                // for each catalog id.
                if (clearCache)
                {
                    Utility.Common.ClearCatalogCache();
                }
            }
        }

        public void ClearCatalogsCache()
        {
            // Currency rates are cleared along with catalogs because catalog prices are shown
            // through currency conversion helpers.
            CurrencyHelper.ClearCurrencyRatesCache();
            Portfolio.ClearCatalogsCache();
        }

        public Stream PrepareCatalogItemsTemplate()
        {
            // Any exception from the helper propagates to the caller unchanged; the same pattern
            // is used for export and import.
            try
            {
                return CatalogItemImportHelper.PrepareCatalogItemsTemplate();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Stream ExportCatalogItems(Guid[] catalogObjectIDs)
        {
            try
            {
                return CatalogItemImportHelper.ExportCatalogItems(catalogObjectIDs);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public CatalogItemImportResult ImportCatalogItems(Stream xlStream)
        {
            try
            {
                // The uploaded workbook stream is applied to existing catalog items, and the
                // helper's result object is returned.
                return CatalogItemImportHelper.UpdateCatalogItems(xlStream);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Guid CopyCatalog(CopyCatalogInfo copyCatalogInfo)
        {
            return CopyCatalogInternal(copyCatalogInfo, true);
        }

        /// <summary>
        /// Loads the catalog, clones it, and gives the clone a new ranking and copy-suffixed names.
        /// It optionally copies audience restrictions and saves the clone. It then adjusts prices
        /// according to CustomPriceCopyMode and returns the new object id.
        /// </summary>
        private Guid CopyCatalogInternal(CopyCatalogInfo copyCatalogInfo, bool clearCache)
        {
            // All cultures are loaded so that LanguageTable holds one row per language whose name
            // can be suffixed below.
            ObjectRequest objectRequest = new ObjectRequest("SPSPortfolioType", copyCatalogInfo.PortfolioObjectId)
            {
                GetAllCultures = true
            };
            objectRequest.Load();
            SPSObject originalObject = objectRequest.SpsObject;

            SPSObject copyObject = originalObject.CreateCopy(false);
            copyObject["SPSPortfolioClassbase"]["ObjectID"] = null;

            // The new ranking is one more than the current maximum: a maximum of 7 gives 8. With
            // no rows, MAX returns NULL, the parse falls back to 0 and the copy gets 1.
            object maxRanking = DirectDbCommand.ExecuteScalar("SELECT MAX(Ranking) AS MaxRanking FROM " + "SPSPortfolioClassbase");
            int newRanking = ConvertHelper.ParseInt(maxRanking, 0) + 1;

            // The base name gets the invariant-culture suffix, while each language row gets the
            // suffix looked up for its own LCID.
            copyObject["SPSPortfolioClassbase"]["Name"] = originalObject["SPSPortfolioClassbase"]["Name"] + GetPageString("Suffix.Copy", CultureInfo.InvariantCulture);
            foreach (DataRow row in copyObject.LanguageTable["SPSPortfolioClassbase"].Rows)
            {
                row["Name"] = row["Name"] + GetPageString("Suffix.Copy", CultureInfo.GetCultureInfo((int)row["LCID"]));
            }
            copyObject["SPSPortfolioClassbase"]["Ranking"] = newRanking;

            // Each of the six authorization relations is replaced with the original's references.
            // Without restrictions, the copy is instead flagged unrestricted.
            if (copyCatalogInfo.CopyAudienceRestrictions)
            {
                CopyRelation(originalObject, copyObject, "SPSPortfolioClassbase", "AuthorizedCostCenters");
                CopyRelation(originalObject, copyObject, "SPSPortfolioClassbase", "AuthorizedEnvironments");
                CopyRelation(originalObject, copyObject, "SPSPortfolioClassbase", "AuthorizedLocations");
                CopyRelation(originalObject, copyObject, "SPSPortfolioClassbase", "AuthorizedOrgUnits");
                CopyRelation(originalObject, copyObject, "SPSPortfolioClassbase", "AuthorizedRoles");
                CopyRelation(originalObject, copyObject, "SPSPortfolioClassbase", "AuthorizedUsers");
            }
            else
            {
                copyObject["SPSPortfolioClassbase"]["IsUnrestricted"] = true;
            }

            // Cleanup turns off CustomPrice and nulls every price, currency-code and payment field
            // on each item. The new currency is then set directly because no prices are left to
            // convert.
            if (copyCatalogInfo.CustomPriceCopyMode == CustomPriceCopyMode.Cleanup)
            {
                var catalogItemsCount = copyObject.GetFragmentCount("SVCPortfolioClassServiceItem");
                for (var itemIndex = 0; itemIndex < catalogItemsCount; itemIndex++)
                {
                    copyObject["SVCPortfolioClassServiceItem", itemIndex]["CustomPrice"] = false;
                    ClearCatalogItemBottomLevel(copyObject["SVCPortfolioClassServiceItem", itemIndex]);
                    ClearCatalogItemTopLevel(copyObject["SVCPortfolioClassServiceItem", itemIndex]);
                }
                copyObject.SetRef("SPSPortfolioClassbase", "Currency", copyCatalogInfo.Currency);
            }

            // The copy must be saved first: the currency routine reloads the portfolio from the
            // store by its fragment ID, which is read from the saved copy.
            copyObject.Update();
            // CopyAsIs keeps the numeric prices and only relabels them in the requested currency.
            if (copyCatalogInfo.CustomPriceCopyMode == CustomPriceCopyMode.CopyAsIs)
            {
                UpdateCatalogCurrencyInternal(new UpdateCatalogInfo
                {
                    Currency = copyCatalogInfo.Currency,
                    PortfolioFragmentId = copyObject["SPSPortfolioClassbase"]["ID"].ParseGuid(),
                    PortfolioObjectId = copyObject.ObjectID,
                    ReCalculateAmount = false
                }, clearCache);
            }

            // Recalculate converts the prices from the currency carried over from the original to
            // the requested one. Copies in Cleanup mode reach neither branch.
            if (copyCatalogInfo.CustomPriceCopyMode == CustomPriceCopyMode.Recalculate)
            {
                UpdateCatalogCurrencyInternal(new UpdateCatalogInfo
                {
                    Currency = copyCatalogInfo.Currency,
                    PortfolioFragmentId = copyObject["SPSPortfolioClassbase"]["ID"].ParseGuid(),
                    PortfolioObjectId = copyObject.ObjectID,
                    ReCalculateAmount = true
                }, clearCache);
            }

            // Runs after all updates, so the saved name is checked once more.
            ForcingToRenameCatalog(copyObject.ObjectID);
            return copyObject.ObjectID;

        }

        /// <summary>
        /// Reloads the saved catalog and appends the suffix for the default lookup culture when the
        /// name does not already end with it. This covers a default-culture suffix that differs
        /// from the invariant one added earlier.
        /// </summary>
        private void ForcingToRenameCatalog(Guid objectId)
        {
            SPSObject clonedObject = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSPortfolioType"), objectId);
            string suffix = GetPageString("Suffix.Copy");
            if (!clonedObject["SPSPortfolioClassbase"]["Name"].ToString().EndsWith(suffix))
            {
                clonedObject["SPSPortfolioClassbase"]["Name"] = clonedObject["SPSPortfolioClassbase"]["Name"] + suffix;
                clonedObject.Update();
            }
        }

        /// <summary>
        /// The target relation is cleared first, so afterwards it holds exactly the source's
        /// references, with none left over from the clone.
        /// </summary>
        private static void CopyRelation(SPSObject sourceObject, SPSObject targetObject, string className, string attributeName)
        {
            ClearRelation(targetObject, className, attributeName);
            Guid[] sourceRelations = (Guid[])sourceObject.Related[className, attributeName].GetRef().ToArray(typeof(Guid));
            foreach (Guid assignment in sourceRelations)
            {
                targetObject.Related[className, attributeName].AddRef(assignment);
            }
        }

        private static void ClearRelation(SPSObject targetObject, string className, string attributeName)
        {
            targetObject.Related[className, attributeName].ClearRefs();
        }

        /// <summary>
        /// Nulls the in-set charge, its currency code and PaymentInSet; ClearCatalogItemTopLevel
        /// handles the remaining prices.
        /// </summary>
        private static void ClearCatalogItemBottomLevel(DataRow catalogItem)
        {
            catalogItem["ChargeInSet__CC"] = DBNull.Value;
            catalogItem["ChargeInSet"] = DBNull.Value;
            catalogItem["PaymentInSet"] = DBNull.Value;
        }

        /// <summary>
        /// Nulls the four main charges with their currency codes, plus the payment cycle and
        /// method.
        /// </summary>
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

        /// <summary>
        /// Without a culture the two-argument GRM lookup is used; otherwise the string is looked up
        /// for the given culture.
        /// </summary>
        private static string GetPageString(string id, CultureInfo culture = null)
        {
            return culture == null
                ? GRM.GetString(typeof(CatalogService), id)
                : GRM.GetString(typeof(CatalogService), id, culture);
        }
    }
}
