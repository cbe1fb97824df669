using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;

using talnerex.Portal.BizLayer.Components;

namespace talnerex.Portal.Client.Catalog
{
    /// <summary>
    /// The catalog categories each order recipient may order from, per selected portfolio, kept until
    /// the recipient's or the whole cache is cleared (portfolio change, category edited).
    /// </summary>
    public sealed class CategoriesCache
    {
        /// <summary>
        /// Id of the "all services" entry that heads the list when it is asked for with all.
        /// </summary>
        public static readonly Guid Service_Category_All = new Guid("8c5c4b5e-3f6a-4d2b-9a55-2f0f6a1b7c01");

        private static readonly CategoriesCache _instance = new CategoriesCache();

        private readonly ConcurrentDictionary<Tuple<Guid, Guid>, List<Category>> _categories =
            new ConcurrentDictionary<Tuple<Guid, Guid>, List<Category>>();

        private CategoriesCache()
        {
        }

        public static CategoriesCache Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The category tree of the recipient in the portfolio (Guid.Empty: every portfolio); a new list
        /// each call, headed by the "all services" entry when <paramref name="withAll"/> is set.
        /// </summary>
        public List<Category> GetUserCategories(Guid orderRecipient, Guid portfolio, bool withAll)
        {
            List<Category> categories = _categories.GetOrAdd(Tuple.Create(orderRecipient, portfolio),
                key => ServiceLocator.Current.GetInstance<IServiceCatalogCategory>()
                    .GetUserCategories(key.Item1, key.Item2).Categories
                    .Select(info => new Category(info)).ToList());

            List<Category> result = new List<Category>();
            if (withAll)
            {
                result.Add(new Category(Service_Category_All, GRM.GetString(typeof(CategoriesCache), "AllServices")));
            }
            result.AddRange(categories);
            return result;
        }

        /// <summary>
        /// Drops the recipient's categories of every portfolio.
        /// </summary>
        public void ClearUserCache(Guid orderRecipient)
        {
            foreach (Tuple<Guid, Guid> key in _categories.Keys.Where(key => key.Item1 == orderRecipient).ToList())
            {
                List<Category> removed;
                _categories.TryRemove(key, out removed);
            }
        }

        public void Clear()
        {
            _categories.Clear();
        }
    }
}
