using System;
using System.Linq;

namespace Valnonex.Common.Extensions
{
    /// <summary>
    /// Provides extensions for <see cref="string"/>
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Gets the specified source or the given value if source is <see langword="null"/> or an empty string.
        /// </summary>
        /// <param name="source">The source string.</param>
        /// <param name="value">The value to return if <paramref name="source"/> is <see langword="null"/> or an empty string.</param>
        public static string IfNullOrEmpty(this string source, string value)
        {
            // Only null and "" count as empty here; "  " is returned unchanged.
            if (string.IsNullOrEmpty(source)) return value;
            return source;
        }

        /// <summary>
        /// Gets the specified source or the given value if source is <see langword="null"/> or whitespace.
        /// </summary>
        /// <param name="source">The source string.</param>
        /// <param name="value">The value to return if <paramref name="source"/> is <see langword="null"/> or whitespace.</param>
        public static string IfNullOrWhiteSpace(this string source, string value)
        {
            // Unlike IfNullOrEmpty, strings made only of whitespace also give the fallback value.
            if (string.IsNullOrWhiteSpace(source)) return value;
            return source;
        }

        /// <summary>
        /// Removes every occurrence of the given characters. Throws if source is null.
        /// </summary>
        public static string RemoveAll(this string source, char[] values)
        {
            // Split at each listed character, then join the pieces with no separator. For example,
            // "a-b_c" with ['-','_'] gives "abc". If values is null or empty, Split splits on
            // whitespace instead, so whitespace is removed.
            return string.Join("", source.Split(values));
        }
    }
}
