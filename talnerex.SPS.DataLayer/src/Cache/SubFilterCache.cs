/*
 * Wraps a cache that maps Guids to expression strings and is shared by every instance through a
 * static property. The first constructor call that finds a cache provider creates the cache, with
 * a 60-minute lifetime. The other methods add, read, test and remove entries in that shared cache.
 */
using Valnonex.Common.Collections;
using Valnonex.Contracts.Common.Data;
using Valnonex.Hosting.Contracts;
using System;

namespace talnerex.SPS.DataLayer.Cache
{
    public class SubFilterCache : IDataLayerSubFilterCache
    {
        private static readonly object FilterCacheLock = new object();
        private static ICollectionCache<Guid, string> FilterCache { get; set; }

        public SubFilterCache()
        {
            // This check skips the lock once the cache exists. The second check inside the lock
            // stops two threads that passed this check together from both creating the cache.
            if (FilterCache != null)
            {
                return;
            }
            lock (FilterCacheLock)
            {
                if (FilterCache != null)
                {
                    return;
                }
                var cache = ContainerFactory.Resolver.TryGet<ICacheProvider>();
                if (cache != null)
                {
                    FilterCache = cache.Create<Guid, string>("SubFilterCache", TimeSpan.FromMinutes(60));
                }
            }
        }

        public void AddCacheItem(Guid cacheId, string asqlExpression)
        {
            FilterCache.AddEntry(cacheId, asqlExpression);
        }

        public string GetCacheItem(Guid cacheId)
        {
            string result;
            if (FilterCache.TryGetEntry(cacheId, out result))
            {
                return result;
            }
            // A missing or expired entry ends in this exception; TryGetCacheItem tests for an
            // entry without throwing.
            throw new Exception($"SubFilterCache: element with cacheId {cacheId} not found.");
        }

        public bool TryGetCacheItem(Guid cacheId, out string asqlExpression)
        {
            return FilterCache.TryGetEntry(cacheId, out asqlExpression);
        }

        public void RemoveCacheItem(Guid cacheId)
        {
            FilterCache.RemoveEntry(cacheId);
        }

    }
}
