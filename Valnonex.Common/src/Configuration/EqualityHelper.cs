/*
 * Provides value equality and an order-independent hash for dictionaries. ConnectionConfig uses
 * them so that configs with the same parameters are equal and hash the same.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Common.Configuration
{
    /// <summary>
    ///     A helper to compare collections
    /// </summary>
    public static class EqualityHelper
    {
        public static bool CompareDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary1, Dictionary<TKey, TValue> dictionary2)
        {
            if (dictionary1 == null)
            {
                return dictionary2 == null;
            }

            if (dictionary2 == null || dictionary1.Count != dictionary2.Count)
            {
                return false;
            }

            foreach (var entry in dictionary1)
            {
                TValue otherValue;

                // This lookup uses dictionary2's own key comparer.
                if (!dictionary2.TryGetValue(entry.Key, out otherValue))
                {
                    return false;
                }

                // Two null values count as equal, while null against non-null fails. For example,
                // {a:1,b:null} equals {b:null,a:1}, but {a:1} differs from {a:2}.
                if (entry.Value == null && otherValue == null)
                {
                    continue;
                }

                if (entry.Value == null || otherValue == null || !entry.Value.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        public static int HashCodeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                return 0;
            }

            if (dictionary.Count == 0) return (string.Empty.GetHashCode() * 593);

            var result = 0;
            var enumerable = dictionary.Select(p =>
            {
                var keyHash = (p.Key.GetHashCode() * 593);
                return keyHash ^ (p.Value?.GetHashCode() ?? 0);
            });

            // Sorting the per-entry hashes makes the result independent of enumeration order. For
            // example, entry hashes 5 and 3 sort to 3 then 5, giving (0*593)^3 = 3 and then
            // (3*593)^5 = 1779^5 = 1782. In the default unchecked context the products wrap
            // around.
            foreach (var i in enumerable.OrderBy(v => v))
            {
                result = (result * 593) ^ i;
            }
            
            return result;
        }
    }
}
