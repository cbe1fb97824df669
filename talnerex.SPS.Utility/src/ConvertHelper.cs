/*
 * Converts loosely typed values, such as database fields or request input, into typed values,
 * falling back to a caller's default. It also prepares text for SQL literals and shifts times
 * between UTC and the current user's time zone. Most parse methods forward to
 * Valnonex.Common.ConvertHelper. ParseDouble, IsGuid and the text helpers are implemented here.
 * The time conversions take TimeZoneState.UserTimeZone unless a zone is passed in.
 */
using System;
using System.Globalization;
using Common = Valnonex.Common;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Conversions of database/request values with defaults, and of times between UTC and the
    /// current user's time zone (<see cref="TimeZoneState.UserTimeZone"/>).
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// Thin wrappers that forward unchanged to the common helper, so callers in SPS need only
        /// this namespace.
        /// </summary>
        public static Guid ParseGuid(object value) => Common.ConvertHelper.ParseGuid(value);
        public static Guid ParseGuid(object value, Guid defaultValue) => Common.ConvertHelper.ParseGuid(value, defaultValue);
        public static int ParseInt(object value) => Common.ConvertHelper.ParseInt(value);
        public static int ParseInt(object value, int defaultValue) => Common.ConvertHelper.ParseInt(value, defaultValue);
        public static string ParseString(object value) => Common.ConvertHelper.ParseString(value);
        public static string ParseString(object value, string defaultValue) => Common.ConvertHelper.ParseString(value, defaultValue);
        public static bool ParseBool(object value) => Common.ConvertHelper.ParseBool(value);
        public static bool ParseBool(object value, bool defaultValue) => Common.ConvertHelper.ParseBool(value, defaultValue);
        public static decimal ParseDecimal(object value) => Common.ConvertHelper.ParseDecimal(value);
        public static decimal ParseDecimal(object value, decimal defaultValue) => Common.ConvertHelper.ParseDecimal(value, defaultValue);
        public static DateTime ParseDateTime(object value) => Common.ConvertHelper.ParseDateTime(value);
        public static DateTime ParseDateTime(object value, DateTime defaultValue) => Common.ConvertHelper.ParseDateTime(value, defaultValue);

        /// <summary>
        /// Prices are stored as decimals; an empty or unreadable value gives the default.
        /// </summary>
        public static decimal ParseCurrency(object value, decimal defaultValue) => Common.ConvertHelper.ParseDecimal(value, defaultValue);

        public static double ParseDouble(object value, double defaultValue)
        {
            if (value == null || value is DBNull)
                return defaultValue;
            // Non-string convertibles such as int, decimal or bool convert directly. A type that
            // cannot convert, such as DateTime, throws, and the catch returns the default instead.
            if (value is IConvertible convertible && !(value is string))
            {
                try
                {
                    return convertible.ToDouble(CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
            // Text is read in the invariant culture first, then in the current one.
            string text = value.ToString().Trim();
            double result;
            // NumberStyles.Float allows no thousands separator, so "1,5" fails in the invariant
            // culture. It then succeeds under a German current culture as 1.5, while "1.5" is
            // already read as 1.5 by the first attempt.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
                return result;
            return defaultValue;
        }

        public static bool IsGuid(object value)
        {
            Guid guid;
            // A Guid instance or any value whose text parses as a Guid counts; null and DBNull
            // never do.
            return value != null && !(value is DBNull) && (value is Guid || Guid.TryParse(value.ToString(), out guid));
        }

        /// <summary>
        /// Escapes a value for a quoted ASQL/SQL string literal: a single quote is doubled.
        /// </summary>
        public static string EncodeDbString(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Cuts the text to at most <paramref name="length"/> characters.
        /// </summary>
        public static string TruncateString(string value, int length)
        {
            // A negative length or a text already short enough comes back unchanged. For example
            // ("abcdef", 3) gives "abc".
            if (value == null || length < 0 || value.Length <= length)
                return value;
            return value.Substring(0, length);
        }

        /// <summary>
        /// An empty text becomes null.
        /// </summary>
        public static string ConvertToNull(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Extension form that converts into the current user's time zone.
        /// </summary>
        public static DateTime UTCtoLocalTime(this DateTime utcTime) => UTCtoLocalTime(utcTime, TimeZoneState.UserTimeZone);

        public static DateTime UTCtoLocalTime(DateTime utcTime, TimeZoneInfo timeZone) => Valnonex.Common.ConvertHelper.UTCtoLocalTime(utcTime, timeZone);

        public static DateTime LocalTimeToUTC(DateTime localTime) => LocalTimeToUTC(localTime, TimeZoneState.UserTimeZone);

        public static DateTime LocalTimeToUTC(DateTime localTime, TimeZoneInfo timeZone)
        {
            // The extreme values pass through unconverted, so they keep working as "no date"
            // markers.
            if (localTime == DateTime.MinValue || localTime == DateTime.MaxValue)
                return localTime;
            if (localTime.Kind == DateTimeKind.Utc)
                return localTime;
            // The kind is reset to Unspecified because ConvertTimeToUtc throws for a Local-kind
            // value when the zone is not the machine's local zone. A null zone falls back to the
            // machine's local zone.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), timeZone ?? TimeZoneInfo.Local);
        }
    }
}
