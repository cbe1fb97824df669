/*
 * Implements SQL-style string functions, most of which pass a null input through as null. PatIndex
 * turns a LIKE pattern into a regular expression that TrimBorders anchors.
 */
using System;
using System.Text.RegularExpressions;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    public class StringValidation
    {
        public static string Reverse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            char[] charArray = value.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        public static object PatIndex(string pattern, string expression)
        {
            if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(expression))
            {
                return null;
            }
            // % becomes .*, _ becomes ., a bracket class is copied unchanged, and other literal
            // runs are escaped.
            string regexPattern = Regex.Replace(pattern ?? string.Empty, @"[%_]|\[[^]]*\]|[^%_[]+",
                match =>
                {
                    if (match.Value == "%") return ".*";
                    if (match.Value == "_") return ".";
                    if (match.Value.StartsWith("[") && match.Value.EndsWith("]")) return match.Value;

                    return Regex.Escape(match.Value);
                });
            regexPattern = TrimBorders(regexPattern);
            Match patternMatch = Regex.Match(expression, regexPattern);
            // Example: %ab% becomes .*ab.*, which is trimmed to ab. In xxab it matches at index 2
            // and returns the 1-based position 3; no match returns 0.
            return patternMatch.Success ? patternMatch.Index + 1 : 0;
        }

        public static string Left(string value, int i)
        {
            // A count beyond the length returns the whole string, while a negative count makes
            // Substring throw; Right follows the same rule.
            if (value == null || i > value.Length)
            {
                return value;
            }
            return value.Substring(0, i);
        }

        public static object Len(string value)
        {
            return value?.Length;
        }

        public static string LTrim(string value)
        {
            return value?.TrimStart(' ');
        }

        public static string Replace(string value, string search, string replacement)
        {
            if (value == null || search == null || replacement == null)
            {
                return value;
            }
            // The search text is escaped and matched ignoring case. The replacement is still read
            // as a .NET substitution string, so $ sequences in it are expanded.
            var mRegEx = new Regex(Regex.Escape(search), RegexOptions.IgnoreCase);
            return mRegEx.Replace(value, replacement);
        }

        public static object Right(string value, int i)
        {
            if (value == null || i > value.Length)
            {
                return value;
            }
            return value.Substring(value.Length - i);
        }

        public static object RTrim(string value)
        {
            return value?.TrimEnd(' ');
        }

        public static object SubString(string value, int start, int length)
        {
            if (value == null)
            {
                return null;
            }
            // A start below 1 reduces the length: start 0 with length 3 gives from 0 and len 2,
            // and start -2 with length 2 gives len 0.
            var from = start < 1 ? 0 : start - 1;
            var len = start < 1 ? (length + start - 1 > 0 ? length + start - 1 : 0) : length;
            // The length is clipped to what remains, and a start past the end returns empty before
            // Substring is reached.
            len = (len > value.Length - from) ? (value.Length - from) : len;
            return from > value.Length ? String.Empty : value.Substring(from, len);
        }

        /// <summary>
        /// A .* that came from % at either end is dropped, and an end without one is anchored with
        /// ^ or $.
        /// </summary>
        private static string TrimBorders(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (value.StartsWith(".*"))
            {
                value = value.Substring(2);
            }
            else
            {
                value = "^" + value;
            }
            if (value.EndsWith(".*"))
            {
                value = value.Substring(0, value.Length - 2);
            }
            else
            {
                value += "$";
            }
            return value;
        }
    }
}
