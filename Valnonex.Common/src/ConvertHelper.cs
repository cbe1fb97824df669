/*
 * Turns loosely typed values into Guid, double, int, decimal, bool, string and DateTime, giving a
 * fallback instead of an exception. ParseGuid, ParseBool and ParseDateTime first return a value
 * already of the target type; the parsers then treat null and DBNull as empty through IsEmpty.
 * Where they parse strings, the number, Guid and bool parsers trim the text first, and the number
 * parsers use the invariant culture and pass any other object to Convert, catching only format,
 * cast and overflow errors. UTCtoLocalTime shifts a value rather than reading one.
 */
using System;
using System.Globalization;

namespace Valnonex.Common
{
    /// <summary>
    /// Reads loosely typed values (data row cells, workflow arguments) as a given type: null,
    /// DBNull and values that do not convert give the default; numbers and dates in text are read
    /// with the invariant culture.
    /// </summary>
    public static class ConvertHelper
    {
        public static Guid ParseGuid(object value)
        {
            return ParseGuid(value, Guid.Empty);
        }

        public static Guid ParseGuid(object value, Guid defaultValue)
        {
            if (value is Guid)
            {
                return (Guid)value;
            }
            Guid result;
            // Text is trimmed first, so a Guid with surrounding spaces still reads; a non-string
            // object is read through its ToString.
            return IsEmpty(value) || !Guid.TryParse(value.ToString().Trim(), out result) ? defaultValue : result;
        }

        /// <summary>
        /// The value as a double (invariant culture for text); empty or unparsable values give
        /// the default.
        /// </summary>
        public static double ParseDouble(object value, double defaultValue)
        {
            if (IsEmpty(value))
                return defaultValue;
            if (value is string text)
                return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : defaultValue;
            try
            {
                // Non-string values such as a boxed int or decimal go through IConvertible; an
                // object without it throws InvalidCastException, caught below.
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return defaultValue;
            }
        }

        public static int ParseInt(object value)
        {
            return ParseInt(value, 0);
        }

        public static int ParseInt(object value, int defaultValue)
        {
            if (IsEmpty(value))
            {
                return defaultValue;
            }
            int result;
            if (value is string)
            {
                // NumberStyles.Integer allows only whitespace and a sign: "42" gives 42, while
                // "4.2" and "1,000" give the default.
                return int.TryParse(((string)value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
            }
            try
            {
                // A double is rounded to the nearest even integer, not truncated: 2.5 gives 2 and
                // 3.5 gives 4; values out of Int32 range give the default.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        public static string ParseString(object value)
        {
            return ParseString(value, string.Empty);
        }

        public static string ParseString(object value, string defaultValue)
        {
            // Formats with the invariant culture, so 1.5 becomes "1.5" whatever the thread
            // culture.
            return IsEmpty(value) ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool ParseBool(object value)
        {
            return ParseBool(value, false);
        }

        public static bool ParseBool(object value, bool defaultValue)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (IsEmpty(value))
            {
                return defaultValue;
            }
            var text = value.ToString().Trim();
            // "1" and "0" are checked first because bool.TryParse takes only true and false in any
            // case; "yes" or "2" give the default.
            if (text == "1")
            {
                return true;
            }
            if (text == "0")
            {
                return false;
            }
            bool result;
            return bool.TryParse(text, out result) ? result : defaultValue;
        }

        public static decimal ParseDecimal(object value)
        {
            return ParseDecimal(value, decimal.Zero);
        }

        public static decimal ParseDecimal(object value, decimal defaultValue)
        {
            if (IsEmpty(value))
            {
                return defaultValue;
            }
            decimal result;
            if (value is string)
            {
                // Unlike ParseInt, NumberStyles.Number allows a thousands separator and a decimal
                // point: "1,234.50" gives 1234.50.
                return decimal.TryParse(((string)value).Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
            }
            try
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The UTC time in the given time zone (the local one when none is given); the extreme
        /// values stand for "no date" and are not shifted.
        /// </summary>
        public static DateTime UTCtoLocalTime(DateTime utcTime, TimeZoneInfo timeZone)
        {
            // Both extremes pass through so a "no date" marker stays recognisable after
            // conversion.
            if (utcTime == DateTime.MinValue || utcTime == DateTime.MaxValue)
                return utcTime;
            // SpecifyKind marks the value as UTC because ConvertTimeFromUtc rejects a Local kind;
            // a null zone means the machine's local zone.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timeZone ?? TimeZoneInfo.Local);
        }

        public static DateTime ParseDateTime(object value)
        {
            return ParseDateTime(value, DateTime.MinValue);
        }

        public static DateTime ParseDateTime(object value, DateTime defaultValue)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            // The invariant culture reads slashed numeric dates month first; text without a time
            // gives midnight.
            return IsEmpty(value) || !DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? defaultValue : result;
        }

        private static bool IsEmpty(object value)
        {
            // DBNull.Value is how data rows hold a database NULL, so it counts as empty like null.
            return value == null || value is DBNull;
        }
    }
}
