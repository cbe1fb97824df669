/*
 * Declares a factory for typed caches whose values must be reference types. Its overloads take an
 * optional name and a lifetime given as an Int32 or a TimeSpan. CreateDictionary builds a named
 * observable dictionary, and ClearAll clears across the provider. CacheDefault uses the
 * parameterless Create<string, object>.
 */
using System;
using Valnonex.Common.Dictionaries;

namespace Valnonex.Common.Collections
{
    public interface ICacheProvider
    {
        ICollectionCache<TKey, TValue> Create<TKey, TValue>() where TValue : class;
        ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name) where TValue : class;
        ICollectionCache<TKey, TValue> Create<TKey, TValue>(Int32 cacheLifeTime) where TValue : class;
        ICollectionCache<TKey, TValue> Create<TKey, TValue>(TimeSpan cacheLifeTime) where TValue : class;
        ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name, Int32 cacheLifeTime) where TValue : class;
        ICollectionCache<TKey, TValue> Create<TKey, TValue>(string name, TimeSpan cacheLifeTime) where TValue : class;
        CacheObservableDictionary<TDictionaryKey, TDictionaryValue> CreateDictionary<TDictionaryKey, TDictionaryValue>(string name) where TDictionaryValue : class;
        void ClearAll();
    }

}
