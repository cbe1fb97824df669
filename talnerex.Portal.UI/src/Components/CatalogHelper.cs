using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using talnerex.SPS.DataLayer;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.Client.Catalog;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using DataContracts = talnerex.SPS.Contracts.Portal.DataContracts;
using PaymentMethod = talnerex.SPS.Contracts.Portal.DataContracts.PaymentMethod;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Provides some helper methods for catalog related entities
    /// </summary>
    public static class CatalogHelper
    {
        /// <summary>
        /// Gets expressions for basic Catalog WhereClause without data selecting Tabulator
        /// 
        /// No loading entities from cache.
        /// </summary>
        /// <returns>Expressions for basic Catalog WhereClause </returns>
        public static string GetServicesBasicWhereExpression()
        {
            // The where expression depends on the current order recipient and portfolio held in
            // the session, so the result differs per user and per portfolio selection.
            return CatalogExpressions.GetServicesBasicWhereExpression(SessionHelper.CurrentOrderRecipient, SessionHelper.CurrentPortfolio);
        }

        /// <summary>
        /// Gets List of GUIDs related to categories client currently has access based on specified 
        /// catalog portfolio audience, portfolio audience filter eaxclude list and category audience 
        /// 
        /// No loading entities from cache.
        /// 
        /// </summary>
        /// <param name="withAll">indicater allows to add default record to the list - Select All</param>
        /// <returns>Category - GUID List</returns>
        public static List<Category> GetUserCategories(bool withAll)
        {
            // Passing false keeps the list free of the extra "Select All" record; true adds it for
            // use in drop-downs.
            return CategoriesCache.Instance.GetUserCategories(SessionHelper.CurrentOrderRecipient, SessionHelper.CurrentPortfolio, withAll);
        }

        /// <summary>
        /// Additionall collumns for common catalog Basic Datatable 
        /// </summary>
        /// <returns>Column collection</returns>
        public static string GetServicesBasicAdditionalColumns()
        {
            // The false argument skips the user check, so only the portfolio audience narrows the
            // result here.
            string narrowPortfolioClause = CatalogExpressions.GetPortfolioAudienceWhereClause(SessionHelper.CurrentOrderRecipient, false); //Do not check users

            // The trailing comma is part of the column text because it is inserted as {0} in the
            // middle of the column list below.
            string allowedPortfolios = string.Format("CASE WHEN Exists(SubQuery(SPSPortfolioClassBase as catalog, catalog.ID, catalog.T(SVCPortfolioClassServiceItem).Service = base.ID and catalog[{0}])) THEN 1 ELSE 0 END AS AllowedPortfolios,", narrowPortfolioClause);
            string excludingServicesCount = Service.ExpressionToSelectServiceExludingServicesCount("ExcludingServicesCount");

            // The column list is one comma-separated string, so every fragment except the last
            // must end with a comma. Placeholder {0} receives allowedPortfolios.
            return string.Format("T(SPSCommonClassBase).TypeID as TypeID," +
                                   "T(SPSCommonClassBase).State as ServiceState," +
                                   "PaymentMethod.DisplayString as PaymentMethodDisplay," +
                                   "PaymentCycle.DisplayString as PaymentCycleDisplay," +
                                   "AdditionalInstallationService.PaymentMethod as AdditionalServicePaymentMethod," +
                                   "AdditionalInstallationService.PaymentMethod.DisplayString as AdditionalServicePaymentMethodDisplay," +
                                   "AdditionalInstallationService.PaymentCycle.DisplayString as AdditionalServicePaymentCycleDisplay," +
                                   "AdditionalInstallationService.Amount as AdditionalServiceInstallationAmount," +
                                    "{0}" +
                                   "ISNULL(SSPName, Name) as ServiceName," +
                                   "COALESCE(ProvisioningProcess.T(PLWEWorkflowDescriptorClassBase).SSPFormTypeID, ProvisioningProcess.WorkflowConfiguration.SSPFormTypeID) as ProvisioningSSPFormTypeID," +
                                   "SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1, COUNT(R1.*), base.ID = R1.RequiredServices)  As RequiredServicesCount,"
                                   + excludingServicesCount + ", " +
                                   "ISNULL(SSPDescriptionHTML, Description) as ServiceDescription",
                                   allowedPortfolios);
        }

        /// <summary>
        /// Gets categories for which current asset owner has rights by category audience and catalog portfolio audience filter include/exclude list
        /// 
        /// No loading entities from cache.
        /// 
        /// </summary>
        /// <returns>Array of available categories</returns>
        public static Guid[] GetOrderRecipientAvialableCategories()
        {
            List<Guid> categories = new List<Guid>();
            // One row comes back per article-category relation, so the same category can appear
            // several times.
            DataTable categoryT = FragmentRequestBase.SimpleLoad(
                                SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSArticleClassBase2SPSArticleCategoryClassBase"), "Articles",
                                    string.Format("Categories[{0}]", GetServicesBasicWhereExpression())
                                );

            foreach (DataRow categoryRow in categoryT.Rows)
            {
                Guid category = (Guid)(categoryRow["Articles"]);
                // This drops duplicate categories while keeping first-seen order. Contains is a
                // linear scan, so the cost grows with the square of the row count.
                if (!categories.Contains(category)) categories.Add(category);
            }

            return categories.ToArray();
        }

        /// <summary>
        /// Generate service set or service text to be used as service item column value in data list
        /// 
        /// No loading entities from cache.
        /// 
        /// </summary>
        /// <param name="serviceID">Selected service ID</param>
        /// <returns>Service Set display text to be displayed on ServiceItemList or empty string if there is no rows with selected Service ID</returns>
        public static string GetServiceDisplayString(Guid serviceID)
        {
            // An empty ID is rejected before any query runs. The exception reports "serviceId" as
            // the parameter name.
            if (serviceID == Guid.Empty) throw new ArgumentNullException("serviceId");

            string serviceDisplayString = string.Empty;
            // A service set gets the localized "Set" word and a space as a prefix. Null ArticleID
            // and SSPName parts become empty, so "A1" with name "Mail" renders "A1 - Mail".
            string displayStringExpression = string.Format("CASE WHEN UsedInTypeSPSArticleTypeGroup IS NULL THEN '' ELSE '{0} ' END + \r\n" +
                                        "                                ISNULL(ArticleID,'') + ISNULL(' - ' + SSPName,'') as DisplayString, [ID]", talnerex.SPS.WebUI.Resources.GRM.GetString(typeof(Components.CatalogHelper), "Set"));

            DataTable serviceT = FragmentRequestBase.SimpleLoad(
                                                            PortalConsts.ServiceClassBaseID,
                                                            displayStringExpression,
                                                            string.Format("[ID] = '{0}'", serviceID));

            // Any row count other than exactly one, including zero, leaves the result as an empty
            // string.
            if (serviceT.Rows.Count == 1)
            {
                serviceDisplayString = DataHelper.GetRowValue(serviceT.Rows[0], "DisplayString"); // Show Service or Service Set name
            }

            return serviceDisplayString;
        }

        /// <summary>
        /// Gets url value to service details page
        /// </summary>
        /// <param name="page">Page object to resolve correct url</param>
        /// <param name="serviceID">Service id</param>
        /// <param name="tabulatorID">Current tabulator id</param>
        /// <param name="parameters">Additional parameters to append to url</param>
        /// <returns>Service detail url value</returns>
        public static string GetServiceDetailsUrl(Page page, Guid serviceID, Guid tabulatorID, string parameters)
        {
            string url = page.ResolveUrl("~/Portal/Pages/Catalog/ServiceDetails.aspx");
            List<string> urlQueryParams = new List<string>();

            // ServiceID always comes first in the query string. TabulatorID is added only when it
            // is not empty.
            urlQueryParams.Add(string.Format("ServiceID={0}", serviceID));
            if (tabulatorID != Guid.Empty)
            {
                urlQueryParams.Add(string.Format("TabulatorID={0}", tabulatorID));
            }

            string resultUrl = string.Format("{0}?{1}", url, string.Join("&", urlQueryParams.ToArray()));

            // Extra parameters are appended raw after an '&'. The caller must pass them already
            // URL-encoded and without a leading '?' or '&'.
            if (!string.IsNullOrEmpty(parameters))
            {
                resultUrl = string.Format("{0}&{1}", resultUrl, parameters);
            }

            return resultUrl;
        }

        /// <summary>
        /// Get SQL expression to render indication of services with price defined - Use only against the ServicesBasic view 
        /// </summary>
        internal static string GetServicesWithPriceColumnExpression()
        {
            // The alias "Gr" must match the alias used inside the where clause from ServiceHelper
            // and in the condition below.
            string group = "Gr";
            string whereClause = ServiceHelper.GetCombinedServiceItemsWhereExpression(group, "base.ID", DataContracts.PriceHelper.ExportPriceFields.AmountAbsolute);
            // A priced item is a service that is neither Free nor Fixed with usage-based payment
            // or a zero amount.
            string servicePriceDefinedIfCondition =
                     string.Format("({0}.Article.UsedInTypeSPSArticleTypeService IS NOT NULL AND NOT({0}.PriceType = {1} OR ({0}.PriceType = {2} AND ({0}.Article.PaymentMethod = {3} OR {0}.Article.Amount = 0))))",
                                             group, (int)DataContracts.AccountingPriceType.Free, (int)DataContracts.AccountingPriceType.Fixed, (int)(PaymentMethod.UsageBased));

            // A single service yields 0. Only groups count their priced member services.
            return string.Format("CASE WHEN UsedInTypeSPSArticleTypeService IS NOT NULL THEN 0 ELSE SUBQUERY(SPSArticleGroupClassArticle as {0}, COUNT({0}.*), {1} AND {2}) END as ServicesWithPriceCount",
                                            group, whereClause, servicePriceDefinedIfCondition);
        }

        /// <summary>
        /// Checks if initial paging parameters (current page number and page size) were set as 
        /// Query String parameters and sets them for the given paged item view if needed 
        /// </summary>
        /// <param name="dataList">The PagedDataView object to be filled</param>
        internal static void InitDataListPageNumAndSizeFromRequest(PagedDataList dataList)
        {
            HttpRequest request = HttpContext.Current.Request;

            // A null list does nothing, and no exception is thrown.
            if (dataList != null)
            {
                // Paging is restored only when the user came back from ServiceDetails.aspx. Any
                // other referrer leaves the list's defaults untouched.
                if (request.UrlReferrer != null && request.UrlReferrer.Segments.Length > 0)
                {
                    string linkRefererPageName = request.UrlReferrer.Segments[request.UrlReferrer.Segments.Length - 1];
                    if (linkRefererPageName.Equals("ServiceDetails.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        string linkRefererQuery = request.UrlReferrer.Query;
                        // Length greater than 1 ensures there is at least one character after the
                        // '?'.
                        if (linkRefererQuery.Length > 1)
                        {
                            if (linkRefererQuery[0] == '?')
                            {
                                linkRefererQuery = linkRefererQuery.Substring(1);
                                string[] linkRefererQueryParams = linkRefererQuery.Split('&');

                                foreach (string param in linkRefererQueryParams)
                                {
                                    if (param.StartsWith("CatalogPageIndex="))
                                    {
                                        int pageIndex;
                                        // Values that do not parse are skipped. The parsed number
                                        // is not range-checked, so a negative or zero value is
                                        // passed on as it is.
                                        if (int.TryParse(param.Substring("CatalogPageIndex=".Length), out pageIndex))
                                        {
                                            dataList.CurrentPage = pageIndex;
                                        }
                                    }
                                    else if (param.StartsWith("CatalogPageSize="))
                                    {
                                        int pageSize;
                                        if (int.TryParse(param.Substring("CatalogPageSize=".Length), out pageSize))
                                        {
                                            dataList.PageSize = pageSize;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds parent categories branch
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns></returns>
        public static List<NavigationItem> BuildParentCategoriesBranch(Guid categoryId)
        {
            // An empty ID returns null, not an empty list, so callers must check for null.
            if (categoryId == Guid.Empty) return null;

            var categories = CategoriesCache.Instance.GetUserCategories(
                SessionHelper.CurrentOrderRecipient,
                SessionHelper.CurrentPortfolio, false);

            return BuildParentCategoriesBranch(categories, categoryId);
        }

        /// <summary>
        /// Builds parent categories branch for the given list
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="categoryId">The category id.</param>
        /// <returns></returns>
        private static List<NavigationItem> BuildParentCategoriesBranch(List<Category> categories, Guid categoryId)
        {
            List<NavigationItem> breadCrumbs = null;
            foreach (Category category in categories)
            {
                // Children are searched first. The current category is added only if the target
                // lies beneath it or is the category itself, which yields a root-to-target path.
                breadCrumbs = BuildParentCategoriesBranch(category.Children, categoryId);

                if (breadCrumbs != null || category.Id == categoryId)
                {
                    // This link uses a fixed tabulator GUID and an app-relative path, unlike
                    // GetCategoryURL, which builds a rooted path from a constant.
                    string url = string.Format("~/Portal/Pages/Catalog/Catalog.aspx?CategoryId={0}&TabulatorId=25f4fc46-b595-4875-b73c-13932f193529", category.Id);
                    NavigationItem item = new NavigationItem(url, category.Name);

                    if (breadCrumbs == null)
                    {
                        breadCrumbs = new List<NavigationItem>();
                    }

                    // Inserting at index 0 while the recursion unwinds puts the root first. For
                    // Root > Sub > Leaf, the order is Leaf, then Sub, then Root prepended.
                    breadCrumbs.Insert(0, item);
                    // Only the first matching branch is used, so when the ID occurs twice the
                    // earlier branch wins.
                    break;
                }
            }

            return breadCrumbs;
        }

        /// <summary>
        /// Recursively finds the category with the specified identifier by browsing the specified list
        /// and the children of it's elements
        /// </summary>
        /// <param name="categories">The list with categories</param>
        /// <param name="categoryId">The identifier of category to locate</param>
        private static Category FindCategory(List<Category> categories, Guid categoryId)
        {
            Category category = null;

            if (categories != null)
            {
                // The current level is checked before descending, so a shallower match wins over a
                // deeper one.
                category = categories.Find(delegate (Category cat) { return cat.Id == categoryId; });
                if (category == null)
                {
                    foreach (Category cat in categories)
                    {
                        if (cat.Children != null)
                        {
                            category = FindCategory(cat.Children, categoryId);
                            if (category != null) break;
                        }
                    }
                }
            }

            return category;
        }

        /// <summary>
        /// Gets the category url.
        /// 
        /// No loading entities from cache.
        /// 
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns>Category URL string.</returns>
        private static string GetCategoryURL(Guid categoryId)
        {
            string url = string.Empty;

            // An empty category ID yields an empty URL rather than a link.
            if (categoryId != Guid.Empty)
            {
                url = string.Format("{0}?CategoryID={1}&TabulatorID={2}", "/SPS/Portal/Pages/Catalog/Catalog.aspx", categoryId, Constants.TabulatorId_Catalog);
            }

            return url;
        }

        /// <summary>
        /// Gets the child categories side navigation items via category url.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="maxNestingLevel">Max nesting level.</param>
        /// <returns></returns>
        public static IList<SideNavigationItem> GetChildCategoriesSideNavigationItems(Guid categoryId, int maxNestingLevel)
        {
            IList<SideNavigationItem> items = new List<SideNavigationItem>();

            var categories = GetUserCategories(false);

            if (categories != null)
            {
                Category category = FindCategory(categories, categoryId);

                if (category != null)
                {
                    var childCategories = category.Children;
                    if (childCategories != null)
                    {
                        foreach (Category childCategory in childCategories)
                        {
                            var item = GetSideNavigationItemFromCategory(childCategory);

                            items.Add(item);
                            if (childCategory.Children != null && childCategory.Children.Count > 0)
                            {
                                // Each top-level child starts its own depth count at 0.
                                int level = 0;
                                GetChildCategories(childCategory.Children, ref item, ref level, maxNestingLevel);
                            }
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Recursively Get the child categories.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="sideNavigationItem">The side navigation item.</param>
        /// <param name="currentNestingLevel">The sub collection nesting level.</param>
        /// <param name="maxNestingLevel">Max nesting level.</param>
        private static void GetChildCategories(List<Category> categories, ref SideNavigationItem sideNavigationItem,
            ref int currentNestingLevel, int maxNestingLevel)
        {
            // The method stops when maxNestingLevel is reached; a value of 0 or less adds no
            // grandchildren.
            if (categories != null && sideNavigationItem != null && currentNestingLevel < maxNestingLevel)
            {
                foreach (Category category in categories)
                {
                    SideNavigationItem item = GetSideNavigationItemFromCategory(category);
                    sideNavigationItem.ChildItems.Add(item);

                    if (category.Children != null)
                    {
                        // Each child branch gets its own counter one level deeper, so siblings
                        // receive the same number of levels.
                        int childNestingLevel = currentNestingLevel + 1;
                        GetChildCategories(category.Children, ref item, ref childNestingLevel, maxNestingLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Get side navigation item from a category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        private static SideNavigationItem GetSideNavigationItemFromCategory(Category category)
        {
            SideNavigationItem item = null;

            if (category != null)
            {
                item = new SideNavigationItem();

                item.ID = category.Id.ToString();
                item.Url = GetCategoryURL(category.Id);
                item.Text = category.Name;
            }

            return item;
        }

        /// <summary>
        /// Replaces href by opening only the text part of a link.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns></returns>
        public static string RemoveHrefFromString(string str)
        {
            // The pattern is non-greedy and case-insensitive, so each anchor is replaced by its
            // own inner text. Null input returns an empty string.
            return str != null ? Regex.Replace(str, "<a.*?href=\"(.*?)\".*?>(?<text>.*?)</a>", "${text}", RegexOptions.IgnoreCase) : string.Empty;
        }


        /// <summary>
        /// Check does catalog audience restricts access to order
        /// </summary>
        /// <param name="orderId">Order ID</param>
        /// <param name="userId">User ID</param>
        /// <returns>
        /// TRUE - if user does not have an access to order based on the catalog portfolio audience 
        /// FALSE - otherwise (user has permissions)
        /// </returns>
        public static bool IsCatalogAudienceRestricted(Guid orderId, Guid userId)
        {
            // The false argument skips the user check inside the audience clause.
            DataTable restrictedOrdersT = FragmentRequestBase.SimpleLoad(
                           SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase"),
                           "ID",
                           string.Format("Order[UsedInTypeSPSSelfServiceOrderItemType.ID = '{0}'] AND Catalog[{1}]", orderId,
                                           CatalogExpressions.GetPortfolioAudienceWhereClause(userId, false))
                           );

            // Returns true when no booking of the order matches the audience clause.
            return restrictedOrdersT.Rows.Count == 0;
        }
    }
}
