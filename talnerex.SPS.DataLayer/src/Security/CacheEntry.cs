/*
 * Tracks when a cache entry was last used, in DateTime.Now ticks, so entries can be checked for
 * age; NoDimensionCacheEntry adds a dictionary of AccessTupel rules keyed by Guid.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector;
using System.Threading;

namespace talnerex.SPS.DataLayer.Security
{
    internal class CacheEntry
    {
        protected CacheEntry()
        {
            _lastAccessTime = DateTime.Now.Ticks;
        }

        internal void RefreshAccess()
        {
            // Interlocked keeps this 64-bit write and the read in IsOlder atomic when threads
            // share the entry.
            Interlocked.Exchange(ref _lastAccessTime, DateTime.Now.Ticks);
        }

        /// <summary>
        /// True when the last access precedes checkValue, a tick count; equal values count as not
        /// older.
        /// </summary>
        internal bool IsOlder(long checkValue)
        {
            if (Interlocked.Read(ref _lastAccessTime) < checkValue)
            {
                return true;
            }

            return false;
        }

        private long _lastAccessTime;
    }

    internal class NoDimensionCacheEntry : CacheEntry
    {
        public NoDimensionCacheEntry(IDictionary<Guid, AccessTupel> accessRules)
        {
            AccessRules = accessRules;
        }

        public IDictionary<Guid, AccessTupel> AccessRules { get; }
    }
}
