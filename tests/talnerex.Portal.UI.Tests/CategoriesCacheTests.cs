/*
 * Checks that CategoriesCache asks the registered IServiceCatalogCategory for a recipient's
 * categories once per recipient and portfolio, answers later calls from what it stored, and asks
 * again after ClearUserCache. A stub source records each call and returns one parent category with
 * one child, so the test can count calls and check the shape of the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.Client.Catalog;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using Valnonex.Hosting.Contracts;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class CategoriesCacheTests
    {
        private class CategorySource : IServiceCatalogCategory
        {
            /// <summary>
            /// Each userId and portfolioId pair the cache requested, in call order; comparing this
            /// list shows how often the cache went to the source.
            /// </summary>
            public readonly List<Tuple<Guid, Guid>> Calls = new List<Tuple<Guid, Guid>>();

            public CatalogCategoryResponse GetUserCategories(Guid userId) => GetUserCategories(userId, Guid.Empty);

            public CatalogCategoryResponse GetUserCategories(Guid userId, Guid portfolioId)
            {
                Calls.Add(Tuple.Create(userId, portfolioId));
                // Every call creates new Guids, so ids that match across two calls prove the
                // second list came from the first load.
                var parent = new CatalogCategoryInfo { Id = Guid.NewGuid(), Name = "Hardware" };
                parent.AddChildCategory(new CatalogCategoryInfo { Id = Guid.NewGuid(), Name = "Phones" });
                var response = new CatalogCategoryResponse();
                response.AddCategory(parent);
                return response;
            }
        }

        [Fact]
        public void UserCategories_AreLoadedOncePerRecipientAndPortfolio_UntilTheRecipientIsCleared()
        {
            var source = new CategorySource();
            // The stub goes into the shared container before the first GetUserCategories call,
            // which is where the cache is expected to find its source.
            ContainerFactory.Container.RegisterInstance<IServiceCatalogCategory>(source);
            Guid recipient = Guid.NewGuid(), portfolio = Guid.NewGuid();

            List<Category> withAll = CategoriesCache.Instance.GetUserCategories(recipient, portfolio, true);
            List<Category> plain = CategoriesCache.Instance.GetUserCategories(recipient, portfolio, false);

            // With the flag set to true, the list starts with the Service_Category_All entry and
            // then holds the same loaded category as the plain call.
            Assert.Equal(new[] { CategoriesCache.Service_Category_All, plain[0].Id }, withAll.Select(c => c.Id));
            Assert.Equal("Phones", plain.Single().Children.Single().Name);
            Assert.Equal(new[] { Tuple.Create(recipient, portfolio) }, source.Calls);

            CategoriesCache.Instance.ClearUserCache(recipient);
            CategoriesCache.Instance.GetUserCategories(recipient, portfolio, false);
            Assert.Equal(2, source.Calls.Count);
        }
    }
}
