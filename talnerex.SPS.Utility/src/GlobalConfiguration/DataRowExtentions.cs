/*
 * Adds a typed read of a DataRow column with a default value, choosing the ConvertHelper parser by
 * T.
 */
using System;
using System.Data;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    internal static class DataRowExtentions
    {
        /// <summary>
        /// Returns defaultValue when the row is null or lacks the column; for example,
        /// GetValue(row, "Index", 0) on a table without Index gives 0. Supported types are int,
        /// double, DateTime, bool, string and Guid. Any other T throws, but only when the column
        /// exists, because the missing-column path returns the default first. The (T)(object) casts
        /// box and unbox between T and the parser's concrete type.
        /// </summary>
        public static T GetValue<T>(this DataRow row, string columnName, T defaultValue)
        {
            var value = defaultValue;
            if (row != null && row.Table.Columns.Contains(columnName))
            {
                if (typeof(T) == typeof(Int32))
                {
                    value = (T)(object)ConvertHelper.ParseInt(row[columnName], (Int32)(Object)defaultValue);
                }
                else if (typeof(T) == typeof(Double))
                {
                    value = (T)(object)ConvertHelper.ParseDouble(row[columnName], (Double)(Object)defaultValue);
                }
                else if (typeof(T) == typeof(DateTime))
                {
                    value = (T)(object)ConvertHelper.ParseDateTime(row[columnName], (DateTime)(Object)defaultValue);
                }
                else if (typeof(T) == typeof(Boolean))
                {
                    value = (T)(object)ConvertHelper.ParseBool(row[columnName], (Boolean)(Object)defaultValue);
                }
                else if (typeof(T) == typeof(String))
                {
                    value = (T)(object)ConvertHelper.ParseString(row[columnName], (string)(Object)defaultValue);
                }
                else if (typeof(T) == typeof(Guid))
                {
                    value = (T)(object)ConvertHelper.ParseGuid(row[columnName], (Guid)(Object)defaultValue);
                }
                else
                {
                    throw new Exception("Not implemented");
                }
            }
            return value;
        }
    }
}
