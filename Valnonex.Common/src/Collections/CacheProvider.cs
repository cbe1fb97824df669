/*
 * Makes in-process caches and cache dictionaries and keeps the Clear method of each one it makes,
 * so ClearAll can empty them all in one call. Every public Create overload ends in the private
 * Create, which turns a seconds count into a TimeSpan and passes null when no lifetime is given,
 * which CollectionCache treats as no expiry. CreateDictionary keeps the same bookkeeping for
 * CacheObservableDictionary.
 */
using System;
using System.Collections.Concurrent;
using Valnonex.Common.Dictionaries;

namespace Valnonex.Common.Collections
{
    /// <summary>
    /// In-process ICacheProvider. cacheLifeTime as Int32 is in seconds. ClearAll empties every
    /// cache and dictionary it has made.
    /// </summary>
    public class CacheProvider : ICacheProvider
    {
        /// <summary>
        /// One delegate per cache or dictionary made; nothing is ever taken out, so every created
        /// cache stays reachable from the provider.
        /// </summary>
        private readonly ConcurrentBag<Action> _clears = new ConcurrentBag<Action>();

        public ICollectionCache<TKey, TValue> Create<TKey, TValue>() where TValue : class => Create<TKey, TValue>(null, null);
        public ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name) where TValue : class => Create<TKey, TValue>(name, null);
        /// <summary>
        /// An Int32 lifetime is in seconds: 90 becomes TimeSpan.FromSeconds(90), a minute and a
        /// half.
        /// </summary>
        public ICollectionCache<TKey, TValue> Create<TKey, TValue>(int cacheLifeTime) where TValue : class => Create<TKey, TValue>(null, TimeSpan.FromSeconds(cacheLifeTime));
        public ICollectionCache<TKey, TValue> Create<TKey, TValue>(TimeSpan cacheLifeTime) where TValue : class => Create<TKey, TValue>(null, cacheLifeTime);
        public ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name, int cacheLifeTime) where TValue : class => Create<TKey, TValue>(name, TimeSpan.FromSeconds(cacheLifeTime));
        /// <summary>
        /// The cast picks the private nullable overload; without it the call would resolve to this
        /// same method and recurse.
        /// </summary>
        public ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name, TimeSpan cacheLifeTime) where TValue : class => Create<TKey, TValue>(name, (TimeSpan?)cacheLifeTime);

        private ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name, TimeSpan? cacheLifeTime) where TValue : class
        {
            var cache = new CollectionCache<TKey, TValue>(name, cacheLifeTime);
            // Storing the bound Clear method as a plain Action lets caches of any TKey and TValue
            // share one bag.
            _clears.Add(cache.Clear);
            return cache;
        }

        public CacheObservableDictionary<TDictionaryKey, TDictionaryValue> CreateDictionary<TDictionaryKey, TDictionaryValue>(string name) where TDictionaryValue : class
        {
            var dictionary = new CacheObservableDictionary<TDictionaryKey, TDictionaryValue> { Name = name };
            _clears.Add(dictionary.Clear);
            return dictionary;
        }

        public void ClearAll()
        {
            // Runs each stored clear in turn; an exception from one stops the ones after it.
            foreach (var clear in _clears)
                clear();
        }
    }
}
