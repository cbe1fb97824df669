using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Common.Extensions
{
    /// <summary>
    /// General sequence helpers.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Concatenates the members of a constructed System.Collections.Generic.IEnumerable`1
        /// collection of type System.String, using the specified separator between each member.
        /// </summary>
        /// <param name="source">A collection that contains the strings to concatenate.</param>
        /// <param name="separator">The string to use as a separator. separator is included in the returned string
        /// only if value has more than one element.</param>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="separator"/> is <see langword="null" />.</exception>
        public static string Join<T>(this IEnumerable<T> source, string separator = ",")
        {
            if (source == null) throw new ArgumentNullException("source");
            if (separator == null) throw new ArgumentNullException("separator");

            // Each element is turned into a string with ToString, and null elements become empty
            // strings. An empty source gives "". With the default separator, [1,2,3] gives
            // "1,2,3".
            return string.Join(separator, source);
        }

        /// <summary>
        /// Returns a sequence that contains no duplicate entries according to a specified key selector and key comparer.
        /// </summary>
        /// <param name="source">The sequence to remove duplicate entries from.</param>
        /// <param name="keySelector">A function to extract the key for each element.</param>
        /// <param name="comparer">An object for comparing the keys.</param>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            // Keys are compared with the default equality comparer unless one is given. Evaluation
            // is deferred, so the set is rebuilt on every enumeration.
            var seenKeys = comparer == null ? new HashSet<TKey>() : new HashSet<TKey>(comparer);
            foreach (var element in source)
            {
                // HashSet.Add returns false for a key already seen, so the first element for each
                // key wins and source order is kept. For example, with keys by length,
                // ["a","bb","c"] gives ["a","bb"].
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
