/*
 * Keeps PlaceHolderCacheItem objects in the process-wide MemoryCache.Default, keyed by the string
 * form of the activity Guid, and offers lookups and inserts of HTML prototypes per activity,
 * property and culture. Adding creates the activity's item on first use and afterwards updates the
 * cached item in place.
 */
using System;
using System.Runtime.Caching;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public static class PlaceHolderCacheManager
    {
        private static readonly ObjectCache _cache = MemoryCache.Default;
        /// <summary>
        /// A policy with nothing set gives entries no expiration, so they stay until they are
        /// removed or trimmed by the cache.
        /// </summary>
        private static readonly CacheItemPolicy _policy = new CacheItemPolicy();

        /// <summary>
        /// Direct cast: a missing key gives null, but an object of another type under the key
        /// throws InvalidCastException, unlike Contains, which uses as.
        /// </summary>
        public static PlaceHolderCacheItem Get(string key)
        {
            return (PlaceHolderCacheItem)_cache[key];
        }

        public static HtmlPrototype GetHtmlPrototypeForPropertyByLocale(Guid key, string propertyName, int culture)
        {
            HtmlPrototype htmlPrototype = null;
            PlaceHolderCacheItem placeHolderItem = (PlaceHolderCacheItem)_cache[key.ToString()];
            if (placeHolderItem != null)
            {
                htmlPrototype = placeHolderItem.GetHtmlPrototypeForLocale(propertyName, culture);
            }
            return htmlPrototype;
        }

        public static bool Contains(Guid key, string propertyName, int culture)
        {
            bool contains = false;
            PlaceHolderCacheItem placeHolderItem = _cache[key.ToString()] as PlaceHolderCacheItem;
            if (placeHolderItem != null)
            {
                contains = placeHolderItem.ContainsHtmlPrototypeForLocale(propertyName, culture);
            }
            return contains;
        }

        public static void AddPropertyByLocale(Guid key, HtmlPrototype prototype)
        {
            if (!_cache.Contains(key.ToString()))
            {
                PlaceHolderCacheItem item = new PlaceHolderCacheItem(key);
                item.AddProperty(prototype);
                _cache.Set(key.ToString(), item, _policy);
            }
            else
            {
                // The item is changed in place; writing it back through the indexer stores it
                // again under the same key.
                PlaceHolderCacheItem item = (PlaceHolderCacheItem)_cache[key.ToString()];
                item.AddProperty(prototype);
                _cache[key.ToString()] = item;
            }
        }

        public static void AddPropertyByLocale(Guid key, string propertyName, int culture, string htmlPrototype)
        {
            HtmlPrototype prototype = new HtmlPrototype(key, propertyName, culture, htmlPrototype);
            AddPropertyByLocale(key, prototype);
        }
    }
}
