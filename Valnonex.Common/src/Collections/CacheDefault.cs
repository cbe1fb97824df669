/*
 * Gives the process one lazily created cache with string keys and object values, taken from the
 * ICacheProvider registered with the service locator when Instance is first read. Every member
 * forwards to that one underlying ICollectionCache. Callers that share Instance therefore share
 * all entries, lifetimes and the removal callback.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Hosting.Contracts.DependencyResolver;

#endregion

namespace Valnonex.Common.Collections
{
    public class CacheDefault
    {
        private readonly ICollectionCache<string, object> _cache;
        private static CacheDefault _instance;

        private CacheDefault()
        {
            _cache = ServiceLocator.Current.GetInstance<ICacheProvider>()?.Create<string, object>();
        }

        /// <summary>
        /// The first read builds the instance and stores it, and later reads return the stored one.
        /// </summary>
        public static CacheDefault Instance => _instance ?? (_instance = new CacheDefault());

        public IEnumerable<KeyValuePair<string, object>> GetAll() => _cache.All;

        public bool Contains(string key)
        {
            return _cache.Keys.Contains(key);
        }

        public object AddOrGetExisting(string key, object value)
        {
            // The value is evaluated before the call, so the lambda only hands it to the cache.
            // The result is whatever the cache's AddOrGetExisting returns for this key.
            return _cache.AddOrGetExisting(key, () => value);
        }

        public object AddOrGetExisting(string key, object value, long lifeTimeInSeconds)
        {
            return _cache.AddOrGetExisting(key, () => value, lifeTimeInSeconds);
        }

        public object Get(string key)
        {
            object result;

            // Returns null when TryGetEntry reports no entry, so a missing key reads as null.
            return _cache.TryGetEntry(key, out result) ? result : null;
        }

        public void Set(string key, object value)
        {
            _cache.AddEntry(key, value);
        }

        public Action<string, object> RemovedCallback
        {
            set { _cache.RemovedCallback = value; }
        }

        public void Remove(string key)
        {
            _cache.RemoveEntry(key);
        }

        public object this[string key]
        {
            get
            {
                object result;

                return _cache.TryGetEntry(key, out result) ? result : null;
            }
            set
            {
                _cache.AddEntry(key, value);
            }
        }
    }
}
