/*
 * Stores each value with its absolute UTC expiry under the string form of its key and checks
 * expiry lazily. TryGetEntry and every enumeration (All, Keys, Values, GetCount, Where) drop the
 * expired entries they meet through Remove, which RemoveEntry and Clear use as well, so
 * RemovedCallback runs on each of these removal paths. The expiry is the per-entry seconds given
 * to AddOrGetExisting, else the cache lifetime, else DateTime.MaxValue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Common.Collections
{
    /// <summary>
    /// In-memory cache keyed by the string form of TKey. An entry lives for its own lifetime in
    /// seconds or the cache's lifetime (null: forever); an expired entry is dropped when next seen,
    /// and RemovedCallback runs for it as for RemoveEntry.
    /// </summary>
    internal sealed class CollectionCache<TKey, TValue> : ICollectionCache<TKey, TValue> where TValue : class
    {
        /// <summary>
        /// Two keys whose Convert.ToString forms match share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<TValue, DateTime>> _entries = new ConcurrentDictionary<string, Tuple<TValue, DateTime>>();
        private readonly TimeSpan? _lifeTime;

        public string Name { get; }

        public CollectionCache(string name, TimeSpan? lifeTime)
        {
            Name = name;
            _lifeTime = lifeTime;
        }

        public Action<string, TValue> RemovedCallback { get; set; }

        private static string KeyOf(TKey key) => Convert.ToString(key);

        private DateTime ExpiresAt(long? lifeTime)
        {
            // Example: lifeTime 30 with a ten-minute cache lifetime gives now plus 30 s; lifeTime
            // null gives now plus ten minutes, and with no cache lifetime either, MaxValue, which
            // the strict greater-than tests never find expired.
            TimeSpan? span = lifeTime.HasValue ? TimeSpan.FromSeconds(lifeTime.Value) : _lifeTime;
            return span.HasValue ? DateTime.UtcNow + span.Value : DateTime.MaxValue;
        }

        private IEnumerable<KeyValuePair<string, Tuple<TValue, DateTime>>> Live()
        {
            // ToArray takes a snapshot, so removing expired entries inside the loop does not
            // disturb the enumeration.
            foreach (var entry in _entries.ToArray())
            {
                if (entry.Value.Item2 > DateTime.UtcNow)
                    yield return entry;
                else
                    Remove(entry.Key);
            }
        }

        private void Remove(string key)
        {
            // Only the call whose TryRemove succeeds runs the callback, so a key removed by two
            // threads at once is reported once.
            if (_entries.TryRemove(key, out var removed))
                RemovedCallback?.Invoke(key, removed.Item1);
        }

        public bool TryGetEntry(TKey key, out TValue result)
        {
            string k = KeyOf(key);
            if (_entries.TryGetValue(k, out var entry))
            {
                if (entry.Item2 > DateTime.UtcNow)
                {
                    result = entry.Item1;
                    return true;
                }
                // An expired entry counts as missing and is removed now, running RemovedCallback.
                Remove(k);
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Overwrites any entry under the key with the cache lifetime; RemovedCallback does not run
        /// for the replaced value.
        /// </summary>
        public void AddEntry(TKey key, TValue entry) => _entries[KeyOf(key)] = Tuple.Create(entry, ExpiresAt(null));

        /// <summary>
        /// ToList runs the expiry sweep at once and returns a fixed list, not a lazy sequence.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TValue>> All => Live().Select(a => new KeyValuePair<string, TValue>(a.Key, a.Value.Item1)).ToList();

        public TValue AddOrGetExisting(TKey key, Func<TValue> valueFactory, long? lifeTime = null)
        {
            if (TryGetEntry(key, out var existing))
                return existing;
            // GetOrAdd keeps an entry another thread stored after the check above; valueFactory
            // may still run and its result be dropped.
            return _entries.GetOrAdd(KeyOf(key), k => Tuple.Create(valueFactory(), ExpiresAt(lifeTime))).Item1;
        }

        /// <summary>
        /// The predicate sees only live keys, since it runs over Keys.
        /// </summary>
        public IEnumerable<string> Where(Func<string, bool> predicate) => Keys.Where(predicate).ToList();

        public void RemoveEntry(TKey key) => Remove(KeyOf(key));

        public void Clear()
        {
            foreach (var key in _entries.Keys.ToArray())
                Remove(key);
        }

        public IEnumerable<string> Keys => Live().Select(a => a.Key).ToList();

        public IEnumerable<TValue> Values => Live().Select(a => a.Value.Item1).ToList();

        /// <summary>
        /// Counting sweeps expired entries too, so it can run RemovedCallback.
        /// </summary>
        public long GetCount => Live().Count();
    }
}
