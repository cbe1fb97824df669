/*
 * Extension methods that let any object, even a null reference, be parsed with calls such as
 * value.ParseInt(). Each one forwards to the ConvertHelper overload of the same shape, so the
 * parsing rules and defaults live only there.
 */
using System;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// ConvertHelper's parsing as extension methods on values (cells, cache entries, view state).
    /// </summary>
    public static class ObjectParseExtensions
    {
        /// <summary>
        /// What happens on unparsable input is decided by ConvertHelper; these wrappers add no
        /// checks of their own.
        /// </summary>
        public static int ParseInt(this object value) => ConvertHelper.ParseInt(value);

        public static int ParseInt(this object value, int defaultValue) => ConvertHelper.ParseInt(value, defaultValue);

        public static Guid ParseGuid(this object value) => ConvertHelper.ParseGuid(value);

        public static Guid ParseGuid(this object value, Guid defaultValue) => ConvertHelper.ParseGuid(value, defaultValue);

        public static string ParseString(this object value) => ConvertHelper.ParseString(value);

        public static string ParseString(this object value, string defaultValue) => ConvertHelper.ParseString(value, defaultValue);

        public static bool ParseBool(this object value) => ConvertHelper.ParseBool(value);

        public static bool ParseBool(this object value, bool defaultValue) => ConvertHelper.ParseBool(value, defaultValue);

        /// <summary>
        /// ParseDateTime has only the overload that takes a default value, so callers always supply
        /// one.
        /// </summary>
        public static DateTime ParseDateTime(this object value, DateTime defaultValue) => ConvertHelper.ParseDateTime(value, defaultValue);
    }
}
