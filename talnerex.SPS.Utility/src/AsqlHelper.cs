/*
 * Gives static helpers for building query text, such as joined GUID lists, IN conditions and
 * prepared string and date literals, by passing each call unchanged to the
 * Valnonex.Common.AsqlHelper method of the same name.
 */
using System;

namespace talnerex.SPS.Utility
{
    public static class AsqlHelper
    {
        public static string Join(string separator, System.Collections.Generic.IEnumerable<Guid> values)
        {
            return Valnonex.Common.AsqlHelper.Join(separator, values);
        }

        /// <summary>
        /// Fixes the type argument to Guid, so callers holding GUIDs need not name it.
        /// </summary>
        public static string BuildInCondition(string fieldName, System.Collections.Generic.IEnumerable<Guid> values)
        {
            return Valnonex.Common.AsqlHelper.BuildInCondition<Guid>(fieldName, values);
        }

        /// <summary>
        /// The sequence here is non-generic, so the element type cannot be inferred and T must be
        /// given explicitly.
        /// </summary>
        public static string BuildInCondition<T>(string fieldName, System.Collections.IEnumerable values)
        {
            return Valnonex.Common.AsqlHelper.BuildInCondition<T>(fieldName, values);
        }

        public static string BuildInCondition<T>(string fieldName, System.Collections.Generic.IEnumerable<T> values)
        {
            return Valnonex.Common.AsqlHelper.BuildInCondition<T>(fieldName, values);
        }

        public static string PrepareString(string str)
        {
            return Valnonex.Common.AsqlHelper.PrepareString(str);
        }

        public static string PrepareDateTime(DateTime dateTime)
        {
            return Valnonex.Common.AsqlHelper.PrepareDateTime(dateTime);
        }

        /// <summary>
        /// A call with only a DateTime binds to the one-parameter overload above, because C#
        /// prefers a candidate that needs no default arguments; this overload is reached only when
        /// addQuotes is passed.
        /// </summary>
        public static string PrepareDateTime(DateTime dateTime, bool addQuotes = false)
        {
            return Valnonex.Common.AsqlHelper.PrepareDateTime(dateTime, addQuotes);
        }
    }
}
