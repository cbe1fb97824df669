using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// Reads typed values from data rows of the portal's fragment requests and formats prices, dates
    /// and values for the ASQL filters the portal pages build.
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// The column's value as text; DBNull gives an empty string.
        /// </summary>
        public static string GetRowValue(this DataRow row, string columnName)
        {
            return ConvertHelper.ParseString(row[columnName]);
        }

        /// <summary>
        /// The column's value as <typeparamref name="T"/>; DBNull gives default(T). Enums are stored
        /// as numbers, Guids may come as text.
        /// </summary>
        public static T GetRowValue<T>(this DataRow row, string columnName)
        {
            object value = row[columnName];
            if (value == null || value is DBNull)
                return default(T);
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is T)
                return (T)value;
            if (type.IsEnum)
                return (T)Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(Guid))
                return (T)(object)ConvertHelper.ParseGuid(value);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date column (stored in UTC) in the current user's time zone; DBNull gives DateTime.MinValue.
        /// </summary>
        public static DateTime GetRowLocalDate(this DataRow row, string columnName)
        {
            object value = row[columnName];
            if (value == null || value is DBNull)
                return DateTime.MinValue;
            return ConvertHelper.UTCtoLocalTime(ConvertHelper.ParseDateTime(value));
        }

        /// <summary>
        /// The price with the symbol of the active currency <paramref name="currencyId"/>; the symbol
        /// stands before or after the amount as the current culture places it.
        /// </summary>
        public static string FormatPrice(decimal price, Guid currencyId)
        {
            Currency currency = GlobalConfigurationProvider.Instance.GlobalConfiguration.ActiveCurrencies
                .FirstOrDefault(item => item.ID == currencyId);
            if (currency == null)
                return FormatPrice(price);
            return string.Format(
                (10.ToString("C", CultureInfo.CurrentCulture)
                    .StartsWith(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol))
                    ? "{1} {0:#,#0.00}" : "{0:#,#0.00} {1}", price, currency.CurrencySymbol);
        }

        /// <summary>
        /// The price without a currency symbol.
        /// </summary>
        public static string FormatPrice(decimal price)
        {
            return string.Format("{0:#,#0.00}", price);
        }

        /// <summary>
        /// Text for a quoted ASQL literal: single quotes are doubled.
        /// </summary>
        public static string GetSqlSafeString(string value)
        {
            return Valnonex.Common.AsqlHelper.PrepareString(value);
        }

        /// <summary>
        /// A date picked in the user's time zone as an ASQL date constant in UTC, e.g. #2020-01-31 13:05:00#.
        /// </summary>
        public static string GetAsqlDateConstant(DateTime localDate)
        {
            return ConvertHelper.LocalTimeToUTC(localDate).ToString("#yyyy-MM-dd HH:mm:ss#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The list of ids for an ASQL "IN (...)" clause, e.g. 'a','b'. An empty list gives the empty
        /// Guid, so the clause stays valid and matches nothing.
        /// </summary>
        public static string GetInSubquery(IEnumerable<Guid> ids)
        {
            Guid[] values = (ids ?? Enumerable.Empty<Guid>()).ToArray();
            if (values.Length == 0)
                values = new[] { Guid.Empty };
            return Valnonex.Common.AsqlHelper.Join(",", values);
        }

        /// <summary>
        /// A new folder name in the database file storage for attachments uploaded before their object
        /// exists; the files are copied to the object's folder on saving.
        /// </summary>
        public static string GetTempDbStorageFolderName()
        {
            return string.Format("TEMP:{0}", Guid.NewGuid());
        }
    }
}
