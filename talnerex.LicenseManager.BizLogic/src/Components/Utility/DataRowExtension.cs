/*
 * Typed accessors for DataRow cells that hand the raw value to ConvertHelper together with a
 * fallback, so callers write row.GetInt("Count") instead of converting by hand.
 */
using System;
using System.Data;
using Valnonex.Common;

namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
    public static class DataRowExtension
    {
        public static int GetInt(this DataRow row, string fieldName, int defaultValue = 0)
        {
            // The default covers only the parsed value: reading row[fieldName] throws an
            // ArgumentException when the table has no such column.
            return ConvertHelper.ParseInt(row[fieldName], defaultValue);
        }

        public static string GetString(this DataRow row, string fieldName, string defaultValue = null)
        {
            return ConvertHelper.ParseString(row[fieldName], defaultValue);
        }

        public static string GetStringOrEmpty(this DataRow row, string fieldName)
        {
            // Falls back to an empty string instead of null.
            return row.GetString(fieldName, string.Empty);
        }

        public static Guid GetGuid(this DataRow row, string fieldName, Guid defaultValue)
        {
            return ConvertHelper.ParseGuid(row[fieldName], defaultValue);
        }

        public static Guid GetGuidOrDefault(this DataRow row, string fieldName)
        {
            // Falls back to Guid.Empty.
            return row.GetGuid(fieldName, default(Guid));
        }

        /// <summary>
        /// This overload has no fallback, so the result for an unparsable cell is left to
        /// ConvertHelper.ParseGuid.
        /// </summary>
        public static Guid GetGuid(this DataRow row, string fieldName)
        {
            return ConvertHelper.ParseGuid(row[fieldName]);
        }
    }
}
