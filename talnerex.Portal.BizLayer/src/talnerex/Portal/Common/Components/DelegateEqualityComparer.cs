/*
 * Turns a key function into an IEqualityComparer<T>, so Distinct, HashSet and the like treat items
 * with equal keys as one. The key is computed again on each Equals and GetHashCode call and is not
 * cached.
 */
using System;
using System.Collections.Generic;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// Compares items by a key taken from each (e.g. for Distinct): equal keys make equal items.
    /// </summary>
    public static class DelegateEqualityComparer
    {
        public static IEqualityComparer<T> Create<T, TKey>(Func<T, TKey> keySelector)
        {
            return new KeyComparer<T, TKey>(keySelector);
        }

        private class KeyComparer<T, TKey> : IEqualityComparer<T>
        {
            private readonly Func<T, TKey> _keySelector;

            public KeyComparer(Func<T, TKey> keySelector)
            {
                _keySelector = keySelector;
            }

            public bool Equals(T x, T y)
            {
                return EqualityComparer<TKey>.Default.Equals(_keySelector(x), _keySelector(y));
            }

            public int GetHashCode(T obj)
            {
                TKey key = _keySelector(obj);
                // A null key hashes to 0, in line with Equals, where the default comparer counts
                // two null keys as equal.
                return key == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(key);
            }
        }
    }
}
