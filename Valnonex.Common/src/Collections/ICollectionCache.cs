/*
 * Describes a typed cache with lookup, insert, add-or-get with an optional lifetime, removal,
 * clearing, key and count queries, and a removal callback. All and Keys expose string keys
 * whatever TKey is.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Common.Collections
{
    public interface ICollectionCache<TKey, TValue> where TValue : class
    {
        Boolean TryGetEntry(TKey key, out TValue result);
        void AddEntry(TKey key, TValue entry);

        IEnumerable<KeyValuePair<string, TValue>> All { get; }

        /// <summary>
        /// valueFactory supplies the value to store. CacheDefault passes lifeTime in seconds.
        /// </summary>
        TValue AddOrGetExisting(TKey key, Func<TValue> valueFactory, long? lifeTime = null);

        IEnumerable<String> Where(Func<String, Boolean> predicate);
        void RemoveEntry(TKey key);
        
        void Clear();

        IEnumerable<string> Keys { get; }

        /// <summary>
        /// Values ONLY for Dictionary Cache!
        /// </summary>
        IEnumerable<TValue> Values { get; }
        /// <summary>
        /// Callback methood on Item Remove
        /// </summary>
        Action<String, TValue> RemovedCallback { get; set; }

        long GetCount { get; }
    }
}
