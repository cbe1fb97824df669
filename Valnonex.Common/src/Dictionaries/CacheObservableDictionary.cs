/*
 * Wraps a `ConcurrentDictionary` and raises `DictionaryChanged` after each mutation that goes
 * through this class. Each event carries an Add, Replace, Remove or Reset action, the dictionary's
 * `Name`, and the key and value involved. Add or Replace is chosen by a `ContainsKey` check made
 * just before the underlying call. Reads, enumeration and copies pass straight through without
 * events. `DictionaryRestored` is never raised by changes; it is invoked only through
 * `TryInvokeDictionaryRestore` to obtain a value for a key.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Valnonex.Common.Dictionaries
{
    public sealed class CacheObservableDictionary<TKey, TValue> : ICacheObservableDictionary<TKey, TValue>
        where TValue : class
    {
        /// <summary>
        /// Holds all entries; every member delegates to it, often through an interface cast for
        /// members it implements explicitly.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, TValue> _internal;
        /// <summary>
        /// Defaults to a fresh GUID string per instance and is sent with every event, so a handler
        /// attached to several dictionaries can tell the source.
        /// </summary>
        public string Name { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Raised synchronously on the calling thread, after the underlying change has completed.
        /// </summary>
        public event CacheDictionaryChangeEventHandler<TKey, TValue> DictionaryChanged;
        public event CacheDictionaryRestoreEventHandler<TKey, TValue> DictionaryRestored;

        public CacheObservableDictionary()
        {
            _internal = new ConcurrentDictionary<TKey, TValue>();
        }

        public CacheObservableDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection)
        {
            _internal = new ConcurrentDictionary<TKey, TValue>(collection);
        }

        public CacheObservableDictionary(IEqualityComparer<TKey> comparer)
        {
            _internal = new ConcurrentDictionary<TKey, TValue>(comparer);
        }

        public CacheObservableDictionary(int concurrencyLevel, int capacity)
        {
            _internal = new ConcurrentDictionary<TKey, TValue>(concurrencyLevel, capacity);
        }

        public CacheObservableDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection, IEqualityComparer<TKey> comparer)
        {
            _internal = new ConcurrentDictionary<TKey, TValue>(collection, comparer);
        }

        public CacheObservableDictionary(int concurrencyLevel, int capacity, IEqualityComparer<TKey> comparer)
        {
            _internal = new ConcurrentDictionary<TKey, TValue>(concurrencyLevel, capacity, comparer);
        }

        public CacheObservableDictionary(int concurrencyLevel, IEnumerable<KeyValuePair<TKey, TValue>> collection, IEqualityComparer<TKey> comparer)
        {
            _internal = new ConcurrentDictionary<TKey, TValue>(concurrencyLevel, collection, comparer);
        }

        public TValue AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            // Presence is checked first so the event can report Add versus Replace; the event
            // carries the value actually stored, `res`.
            bool isAdd = !ContainsKey(key);

            var res = _internal.AddOrUpdate(key, addValueFactory, updateValueFactory);

            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(isAdd
                ? CacheDictionaryChangeAction.Add
                : CacheDictionaryChangeAction.Replace, Name, key, res));

            return res;
        }

        public TValue AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
        {
            bool isAdd = !ContainsKey(key);

            var res = _internal.AddOrUpdate(key, addValue, updateValueFactory);

            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(isAdd
                ? CacheDictionaryChangeAction.Add
                : CacheDictionaryChangeAction.Replace, Name, key, res));

            return res;
        }

        public TValue AddOrUpdate<TArg>(TKey key, Func<TKey, TArg, TValue> addValueFactory, Func<TKey, TValue, TArg, TValue> updateValueFactory, TArg factoryArgument)
        {
            bool isAdd = !ContainsKey(key);

            // Adapts the argument-taking overload by capturing `factoryArgument` in lambdas for
            // the two-factory `AddOrUpdate`.
            var res = _internal.AddOrUpdate(key, k => addValueFactory(k, factoryArgument), (k, oldValue) => updateValueFactory(k, oldValue, factoryArgument));

            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(isAdd
                ? CacheDictionaryChangeAction.Add
                : CacheDictionaryChangeAction.Replace, Name, key, res));

            return res;
        }

        public void Clear()
        {
            _internal.Clear();
            // Reset carries a default key and a null value, since `TValue` is constrained to
            // reference types.
            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(
                CacheDictionaryChangeAction.Reset, Name, default, default));
        }

        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            // An existing key returns its stored value and raises no event; only a key absent
            // beforehand reports Add.
            bool isAdd = !ContainsKey(key);
            var res = _internal.GetOrAdd(key, valueFactory);
            if (isAdd)
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                    Name, key, res));
            return res;
        }

        public TValue GetOrAdd(TKey key, TValue value)
        {
            bool isAdd = !ContainsKey(key);
            var res = _internal.GetOrAdd(key, value);
            if (isAdd)
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                    Name, key, value));
            return res;
        }

        public TValue GetOrAdd<TArg>(TKey key, Func<TKey, TArg, TValue> valueFactory,
            TArg factoryArgument)
        {
            bool isAdd = !ContainsKey(key);
            var res = _internal.GetOrAdd(key, k => valueFactory(k, factoryArgument));
            if (isAdd)
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                    Name, key, res));
            return res;
        }

        public bool TryAdd(TKey key, TValue value)
        {
            // A duplicate key returns false without an event.
            if (_internal.TryAdd(key, value))
            {
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                    Name, key, value));
                return true;
            }

            return false;
        }

        public bool TryRemove(TKey key, out TValue value)
        {
            // The event carries the value that was removed.
            if (_internal.TryRemove(key, out value))
            {
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Remove,
                    Name, key, value));
                return true;
            }

            return false;
        }

        public bool TryUpdate(TKey key, TValue newValue, TValue comparisonValue)
        {
            // Succeeds only when the current value equals `comparisonValue`, and the event then
            // reports `newValue`.
            if (_internal.TryUpdate(key, newValue, comparisonValue))
            {
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Replace,
                    Name, key, newValue));
                return true;
            }

            return false;
        }

        private void OnDictionaryChanged(CacheObservableChangeArgs<TKey, TValue> e)
        {
            // No subscribers means no call; an exception from a handler reaches the caller after
            // the change is already made.
            DictionaryChanged?.Invoke(this, e);
        }

        #region System.Collection

        public TValue this[TKey key]
        {
            // A missing key throws `KeyNotFoundException`, as the `IDictionary` indexer does.
            get => ((IDictionary<TKey, TValue>)_internal)[key];
            set
            {
                // Checked before the write so the event reports Add for a new key and Replace for
                // an existing one.
                bool isAdd = !((IDictionary<TKey, TValue>)_internal).ContainsKey(key);
                ((IDictionary<TKey, TValue>)_internal)[key] = value;

                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(isAdd
                    ? CacheDictionaryChangeAction.Add
                    : CacheDictionaryChangeAction.Replace, Name, key, value));
            }
        }

        public int Count => ((ICollection<KeyValuePair<TKey, TValue>>)_internal).Count;

        public bool IsReadOnly => ((ICollection<KeyValuePair<TKey, TValue>>)_internal).IsReadOnly;

        public ICollection<TKey> Keys => ((IDictionary<TKey, TValue>)_internal).Keys;

        public ICollection<TValue> Values => ((IDictionary<TKey, TValue>)_internal).Values;

        /// <summary>
        /// A duplicate key throws from the underlying add before any event is raised.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_internal).Add(item);
            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                Name, item.Key, item.Value));
        }


        /// <summary>
        /// Same rule as the pair overload: a duplicate throws and no event fires.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            ((IDictionary<TKey, TValue>)_internal).Add(key, value);
            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                Name, key, value));
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_internal).Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return ((IDictionary<TKey, TValue>)_internal).ContainsKey(key);
        }


        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_internal).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)_internal).GetEnumerator();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when the key maps to a value equal to `item.Value`; the event then
            // reports that pair.
            bool res = ((ICollection<KeyValuePair<TKey, TValue>>)_internal).Remove(item);
            if (res)
            {
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Remove,
                    Name, item.Key, item.Value));
            }

            return res;
        }

        public bool Remove(TKey key)
        {
            bool res = ((IDictionary<TKey, TValue>)_internal).Remove(key);
            if (res)
            {
                // The event carries a default value here, because this overload does not retrieve
                // the removed value.
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Remove,
                    Name, key, default));
            }

            return res;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return ((IDictionary<TKey, TValue>)_internal).TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)_internal).GetEnumerator();
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public bool TryInvokeDictionaryRestore(TKey key, out TValue value)
        {
            // Returns false with a null value when there is no handler. Otherwise it returns true
            // with the handler's result, which is the last handler's result if several are
            // attached. The result is not stored in the dictionary.
            value = default;
            if (DictionaryRestored == null) return false;
            value = this.DictionaryRestored(this, key);
            return true;
        }
        #endregion


        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => ((IReadOnlyDictionary<TKey, TValue>)_internal).Keys;

        ICollection IDictionary.Keys => ((IDictionary)_internal).Keys;

        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values =>
            ((IReadOnlyDictionary<TKey, TValue>)_internal).Values;

        ICollection IDictionary.Values => ((IDictionary)_internal).Values;

        public object this[object key]
        {
            get => ((IDictionary)_internal)[key];
            set
            {
                bool isAdd = !((IDictionary)_internal).Contains(key);
                ((IDictionary)_internal)[key] = value;

                // The casts require `key` to be a `TKey` and `value` a `TValue`; otherwise they
                // throw after the write has happened.
                OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(isAdd
                    ? CacheDictionaryChangeAction.Add
                    : CacheDictionaryChangeAction.Replace, Name, (TKey)key, (TValue)value));
            }
        }

        public bool IsFixedSize => ((IDictionary)_internal).IsFixedSize;

        public object SyncRoot => ((ICollection)_internal).SyncRoot;

        public bool IsSynchronized => ((ICollection)_internal).IsSynchronized;

        /// <summary>
        /// An untyped add also raises Add; the casts for the event follow the same type rule as the
        /// object indexer.
        /// </summary>
        public void Add(object key, object value)
        {
            ((IDictionary)_internal).Add(key, value);
            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Add,
                Name, (TKey)key, (TValue)value));
        }

        public bool Contains(object key)
        {
            return ((IDictionary)_internal).Contains(key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return ((IDictionary)_internal).GetEnumerator();
        }

        /// <summary>
        /// The non-generic `Remove` returns nothing, so the Remove event is raised whether or not
        /// the key was present.
        /// </summary>
        public void Remove(object key)
        {
            ((IDictionary)_internal).Remove(key);
            OnDictionaryChanged(new CacheObservableChangeArgs<TKey, TValue>(CacheDictionaryChangeAction.Remove,
                Name, (TKey)key, default));
        }

        /// <summary>
        /// Copying to an array changes nothing and raises no event.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            ((ICollection)_internal).CopyTo(array, index);
        }
    }
}
