using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valnonex.Common
{
    /// <summary>
    /// Helper methods for ASQL-Queries
    /// </summary>
    public static class AsqlHelper
    {
        /// <summary>
        /// Returns <paramref name="values"/> separated using <paramref name="separator"/>
        /// </summary>
        /// <param name="separator">Separator</param>
        /// <param name="values">Values</param>
        public static string Join(string separator, IEnumerable<Guid> values)
        {
            // Only Guid values are joined here, so every value is wrapped in single quotes, e.g.
            // two ids give 'a','b'.
            var result = new StringBuilder();
            Join(result, separator, values);
            return result.ToString();
        }

        /// <summary>
        /// Builds IN-Condition for a list of <see cref="Guid"/>.
        /// </summary>
        /// <param name="fieldName">Name of the fields</param>
        /// <param name="values">List of values</param>
        /// <returns>IN-Condition</returns>
        public static string BuildInCondition(this string fieldName, IEnumerable<Guid> values)
        {
            // The explicit type argument keeps the typed overload, so values are quoted as Guids
            // rather than matched as a plain IEnumerable.
            return BuildInCondition<Guid>(fieldName, values);
        }

        /// <summary>
        /// Builds IN-Condition for a list of values.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="values">List of values</param>
        /// <returns>IN-Condition</returns>
        public static string BuildInCondition<T>(string fieldName, IEnumerable values)
        {
            // OfType drops nulls and items that are not T, so a list holding only such items
            // yields the always-false condition.
            return BuildInCondition<T>(fieldName, values.OfType<T>());
        }

        /// <summary>
        /// Builds IN-Condition for a list of values.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="values">List of values</param>
        /// <returns>IN-Condition</returns>
        public static string BuildInCondition<T>(string fieldName, IEnumerable<T> values)
        {
            StringBuilder clause = new StringBuilder();
            // An empty IN list is not valid SQL, so an empty input gets a condition that matches
            // no row instead.
            if (!IsEmpty(values))
            {
                clause.Append(fieldName);
                clause.Append(" IN (");
                // Values are appended as they are; only strings and Guids are quoted, and quotes
                // inside a quoted string are doubled by Join.
                Join(clause, ",", values);
                clause.Append(")");
                return clause.ToString();
            }
            //Always false, when no ids are given
            return "1 <> 1";
        }

        /// <summary>
        /// Prepares string for database queries
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string PrepareString(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Doubling each single quote keeps the value inside its literal, e.g. O'Hara
                // becomes O''Hara.
                return str.Replace("'", "''");
            }
            // Null and empty input are returned unchanged, so null stays null.
            return str;
        }

        /// <summary>
        /// Prepares DateTime for database queries
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string PrepareDateTime(DateTime dateTime)
        {
            return PrepareDateTime(dateTime, false);
        }

        /// <summary>
        /// Prepares DateTime for database queries
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="addQuotes">Optional parameter, default <c>false</c></param>
        /// <returns></returns>
        public static string PrepareDateTime(DateTime dateTime, bool addQuotes = false)
        {
            // The "s" format is sortable and culture-independent, e.g. 2001-02-03T04:05:06;
            // fractions of a second and time zone are dropped.
            return string.Format(addQuotes ? "'{0:s}'" : "{0:s}", dateTime);
        }

        /// <summary>
        /// Prepares LIKE-Statement
        /// </summary>
        public static string PrepareLikeStatementValue(string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                return keyword;
            }
            // Backslashes are doubled first so the backslashes added for the brackets below are
            // not doubled again.
            keyword = keyword.Replace(@"\", @"\\");
            keyword = keyword.Replace("[", "\\[");
            keyword = keyword.Replace("]", "\\]");
            // Underscore is a single-character wildcard in LIKE; in brackets it matches only a
            // literal underscore.
            keyword = keyword.Replace("_", "[_]");
            // Quotes are doubled last, after the LIKE escapes, so the result can go inside a
            // quoted literal.
            return PrepareString(keyword);
        }

        /// <summary>
        /// Escapes a string and converts it to a value which can be used in an SQL-Query.
        /// </summary>
        /// <param name="stringValue"><see cref="string"/> value</param>
        /// <param name="containsWildcard">Defines whether the string is going to be used with a wildcard in an SQL query.
        /// If <c>true</c> escape symbols of wildcard are not to be escaped.
        /// </param>>
        public static string Escape(string stringValue, bool containsWildcard)
        {
            // A null stringValue throws here, unlike PrepareString.
            var result = new StringBuilder(stringValue.Length);

            // The index is kept so the check below can look at the character that follows.
            foreach (var charInfo in stringValue.Select((value, i) => new {value, i}))
            {
                switch(charInfo.value)
                {
                    case '%':
                    case '*':
                    case '[':
                        // These characters are reserved in SQL. Should be escaped using brackets ([])
                        // http://msdn.microsoft.com/en-us/library/ms187489.aspx
                        var isReservedInSql = containsWildcard &&
                              (ContainsWildcard(charInfo.value.ToString()) // '[' is wildcard in SQL too so escaping it is prohibited
                               || charInfo.i + 1 < stringValue.Length && ContainsWildcard(stringValue[charInfo.i + 1].ToString())); // Escaping is prohibited only when next symbol is special
                        // With wildcards wanted, a '%' is left as a wildcard, and any of these
                        // three is left bare when the next character is '%' or '_'.
                        if (isReservedInSql)
                        {
                            result.Append(charInfo.value);
                        }
                        else
                        {
                            // Wrapping in brackets makes the character literal, e.g. 50% becomes
                            // 50[%] when wildcards are off.
                            result.Append('[').Append(charInfo.value).Append(']');
                        }
                        break;
                    case '\'':
                        result.Append("''");
                        break;
                    default:
                        result.Append(charInfo.value);
                        break;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns <c>true</c> if the specified value contains SQL wildcard
        /// </summary>
        /// <param name="value">String to test</param>
        public static bool ContainsWildcard(string value)
        {
            // Only '%' and '_' count as wildcards here; '*' and '[' do not.
            return !string.IsNullOrEmpty(value) && new[] { "%", "_" }.Any(value.Contains);
        }

        private static bool IsEmpty<T>(IEnumerable<T> values)
        {
            return !values.Any();
        }

        private static void Join<T>(StringBuilder result, string separator, IEnumerable<T> values)
        {
            var i = 0;
            foreach (var value in values)
            {
                if (i > 0)
                {
                    result.Append(separator);
                }
                // The check depends only on T, so for object lists typed as object no value is
                // quoted.
                var requiredQuotes = RequiredQuotes(typeof(T));
                if(requiredQuotes)
                {
                    result.Append("'");
                }
                if (requiredQuotes && value is string)
                {
                    result.Append(PrepareString(value as string));
                }
                else
                {
                    result.Append(value);
                }
                if (requiredQuotes)
                {
                    result.Append("'");
                }
                i++;
            }
        }

        private static bool RequiredQuotes(Type type)
        {
            return type == typeof(string) || type == typeof(Guid);
        }
    }
}
