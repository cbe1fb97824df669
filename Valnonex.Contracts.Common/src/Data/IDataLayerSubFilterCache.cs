/*
 * A cache of asqlExpression strings keyed by a Guid cache id, with add, lookup, try-lookup and
 * removal.
 */
using System;

namespace Valnonex.Contracts.Common.Data
{
    public interface IDataLayerSubFilterCache
    {
        void AddCacheItem(Guid cacheId, string asqlExpression);
        string GetCacheItem(Guid cacheId);
        bool TryGetCacheItem(Guid cacheId, out string asqlExpression);
        void RemoveCacheItem(Guid cacheId);
    }
}
