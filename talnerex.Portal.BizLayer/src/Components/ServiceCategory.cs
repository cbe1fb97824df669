/*
 * Builds the service catalog category tree a user can see. GetUserCategories first loads every
 * category into a parent-child tree. It then loads a flat, de-duplicated list of the categories
 * that hold services matching the user and the optional portfolio. Finally it prunes the tree
 * recursively: a category is kept when it matches that list according to the disabled-list flag,
 * or when any of its descendants is kept. The pruned copies are added to a CatalogCategoryResponse
 * in tree order.
 */
#pragma warning disable 1573, 1591
namespace talnerex.Portal.BizLayer.Components
{
    #region Using Directives
    using System;
    using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
    using talnerex.SPS.DataLayer;
    using System.Collections;
    using System.Collections.Generic;
    using Valnonex.Common;
    using System.Data;
using System.Linq;
using talnerex.Portal.Common;
using ProtectedCIHelper = talnerex.SPS.Utility.ProtectedCIHelper;
    #endregion

    public class ServiceCategory : IServiceCatalogCategory
    {
        #region Constants

        /// <summary>
        /// Schema class name used both to look up the category class ID for the tree query and to
        /// build that query's protected-item filter.
        /// </summary>
        public const string PortalCategoryClassName = "SPSArticleCategoryClassBase";

        #endregion Constants

        #region Public Methods

        public CatalogCategoryResponse GetUserCategories(Guid userId)
        {
            // Passes Guid.Empty as the portfolio, the same value the tree and image subqueries
            // use.
            return GetUserCategories(userId, Guid.Empty);
        }

        public CatalogCategoryResponse GetUserCategories(Guid userId, Guid portfolioId)
        {
            bool isDisabledList = false;
            List<CatalogCategoryInfo> categories = BuildCategoriesTree(userId);
            List<CatalogCategoryInfo> categoryWithServices = GetUserAvailableOrDisabledCategories(userId, portfolioId, out isDisabledList);

            List<CatalogCategoryInfo> availableCategories = null;
            // When no category holds services and the flag is false, no leaf can qualify, so no
            // ancestor can either; the tree walk is skipped and an empty response is returned.
            if (categoryWithServices.Count == 0 && !isDisabledList)
            {
                availableCategories = new List<CatalogCategoryInfo>();
            }
            else
            {
                availableCategories = GetAvailableCategories(categories, categoryWithServices, isDisabledList);
            }

            CatalogCategoryResponse result = new CatalogCategoryResponse();
            foreach (CatalogCategoryInfo category in availableCategories)
            {
                result.AddCategory(category);
            }

            return result;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the tree in two passes over the rows, which are ordered by name. The first pass
        /// creates one node per ID; the second attaches each node to its parent, so a child row may
        /// come before its parent row. Rows with no Parent become roots. Rows whose Parent is not
        /// among the loaded rows are attached nowhere and drop out of the result. A repeated ID
        /// would make Dictionary.Add throw.
        /// </summary>
        private static List<CatalogCategoryInfo> BuildCategoriesTree(Guid userId)
        {
            List<CatalogCategoryInfo> categroies = new List<CatalogCategoryInfo>();
            Dictionary<Guid, CatalogCategoryInfo> dictionary = new Dictionary<Guid, CatalogCategoryInfo>();

            FragmentRequestBase fragmentRequestCategory = new FragmentRequestBase(SPSDataEngineSchemaReader.ClassGetIDFromName(PortalCategoryClassName), ColumnSelectOption.SelectedAttributes
                , String.Format(
                "ID, Parent, Name, Subquery(SPSArticleCategoryClassBase as c, c.Articles.SSPImagePath, c.ID = base.ID AND c.Articles[{0}]) as ImageUrl",
                CatalogExpressions.GetServicesBasicWhereExpression(userId, Guid.Empty)));
            // Replaces the query's Where with the protected-item filter for the category class.
            fragmentRequestCategory.Where = ProtectedCIHelper.AddProtectedItemFilter(PortalCategoryClassName, null);
            fragmentRequestCategory.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "Name", "ASC" }));
            fragmentRequestCategory.Load();

            DataRowCollection rowsCollection = fragmentRequestCategory.DataSet.Tables[0].Rows;

            foreach (DataRow row in rowsCollection)
            {
                Guid categoryId = (Guid)(row["ID"]);
                CatalogCategoryInfo categoryInfo = new CatalogCategoryInfo()
                {
                    Id = categoryId,
                    Name = row["Name"].ToString(),
                    ImageUrl = row["ImageUrl"].ToString()
                };

                dictionary.Add(categoryId, categoryInfo);
            }

            foreach (DataRow row in rowsCollection)
            {
                Guid categoryId = (Guid)(row["ID"]);
                // A DBNull or other non-Guid Parent is treated as Guid.Empty, making the row a
                // root.
                Guid parentId = row["Parent"] is Guid ? (Guid)(row["Parent"]) : Guid.Empty;
                CatalogCategoryInfo categoryInfo = dictionary[categoryId];

                if (parentId != Guid.Empty)
                {
                    if (dictionary.ContainsKey(parentId))
                    {
                        dictionary[parentId].AddChildCategory(categoryInfo);
                    }
                }
                else
                {
                    categroies.Add(categoryInfo);
                }
            }

            return categroies;
        }

        /// <summary>
        /// Reads the article-to-category relation, filtered to categories that match the user and
        /// portfolio. It returns one flat CatalogCategoryInfo per distinct ID found in the Articles
        /// column, taking the name and image from that ID's first row. The out flag is only ever
        /// set to false here.
        /// </summary>
        private static List<CatalogCategoryInfo> GetUserAvailableOrDisabledCategories(Guid userId, Guid portfolioId, out bool isDisabledList)
        {
            isDisabledList = false;
            Dictionary<Guid, object> dictionaryArticleCategory = new Dictionary<Guid, object>();
            List<CatalogCategoryInfo> categoryWithServices = new List<CatalogCategoryInfo>();
            FragmentRequestReport categoryReport = new FragmentRequestReport(SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSArticleClassBase2SPSArticleCategoryClassBase"),
                string.Format("Articles, Subquery(SPSArticleCategoryClassBase as c, c.Articles.SSPImagePath, c.ID = base.Articles AND c.Articles[{0}]) as ImageUrl, Articles.Name as CategoryName", CatalogExpressions.GetServicesBasicWhereExpression(userId, Guid.Empty)));
            // The portfolio is applied only in this filter; the image subquery above always uses
            // Guid.Empty.
            categoryReport.Where = string.Format("Categories[{0}]", CatalogExpressions.GetServicesBasicWhereExpression(userId, portfolioId));
            categoryReport.Load();

            foreach (DataRow row in categoryReport.DataSet.Tables[0].Rows)
            {
                Guid articleId = (Guid)row["Articles"];
                string categoryName = ConvertHelper.ParseString(row["CategoryName"], string.Empty);
                string imageUrl = ConvertHelper.ParseString(row["ImageUrl"], string.Empty);

                // The dictionary acts as a set, because the same category ID can appear on several
                // rows and only its first row is kept.
                if (!dictionaryArticleCategory.ContainsKey(articleId))
                {
                    dictionaryArticleCategory.Add(articleId, null);
                    CatalogCategoryInfo categoryInfo = new CatalogCategoryInfo()
                    {
                        Id = articleId,
                        Name = categoryName,
                        ImageUrl = imageUrl
                    };

                    categoryWithServices.Add(categoryInfo);
                }
            }

            return categoryWithServices;
        }

        /// <summary>
        /// Returns new copies of the qualifying categories at this level, each holding only its
        /// qualifying children, so the input tree is left unchanged.
        /// </summary>
        private static List<CatalogCategoryInfo> GetAvailableCategories(IEnumerable<CatalogCategoryInfo> categories, List<CatalogCategoryInfo> categoryWithServices, bool isDisabledList)
        {
            List<CatalogCategoryInfo> availableCategories = new List<CatalogCategoryInfo>();

            foreach (CatalogCategoryInfo category in categories)
            {
                // Children are filtered first, so a parent with no matching services of its own is
                // still kept when any descendant qualifies.
                List<CatalogCategoryInfo> childCategories = GetAvailableCategories(new List<CatalogCategoryInfo>(category.ChildCategories), categoryWithServices, isDisabledList);

                bool categoryHasServices = categoryWithServices.Any(categoryInfo => categoryInfo.Id == category.Id);
                // Example: root A has child B, and only B is in categoryWithServices. With the
                // flag false, B qualifies by its services, so A is kept with ChildCategories =
                // [B]. With the flag true the test inverts: B is dropped, and A is kept because it
                // has no services.
                if (childCategories.Count > 0
                    || (categoryHasServices && !isDisabledList)
                    || (!categoryHasServices && isDisabledList))
                {
                    // A fresh object is built so that the filtered children do not overwrite
                    // ChildCategories in the source tree.
                    CatalogCategoryInfo categoryInfo = new CatalogCategoryInfo()
                    {
                        Id = category.Id,
                        Name = category.Name,
                        ImageUrl = category.ImageUrl,
                        ChildCategories = childCategories.ToArray()
                    };

                    availableCategories.Add(categoryInfo);
                }
            }

            return availableCategories;
        }

        #endregion Private Methods
    }
}
#pragma warning restore 1573, 1591
