using System;
using System.Data;

namespace Valnonex.Common.Extensions
{
    /// <summary>
    /// Typed reads from DataRow fields that map DBNull to a fallback value.
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="row"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="columnName"/> is <see langword="null" /> or empty.
        /// </exception>
        public static T GetField<T>(this DataRow row, string columnName, T fallbackValue = default(T))
        {
            if (row == null) throw new ArgumentNullException("row");
            if (string.IsNullOrWhiteSpace(columnName)) throw new ArgumentException("Invalid value", "columnName");

            // The DataRow indexer throws for an unknown column name, and the fallback value does
            // not cover that case.
            var value = row[columnName];
            // Both null and DBNull.Value give fallbackValue, which is default(T) unless the caller
            // passes one.
            return value != null && !Equals(value, DBNull.Value) ? CastDbValue<T>(value) : fallbackValue;
        }

        private static T CastDbValue<T>(object value)
        {
            // Boolean columns may hold numbers or strings, so they are converted instead of cast.
            // For example, 1 becomes true and "False" becomes false. Any other T is unboxed
            // directly and throws InvalidCastException when the stored type differs, for example a
            // long column read as int.
            if (typeof(T) == typeof(bool) || typeof(T) == typeof(bool?))
                return (T)Convert.ChangeType(value, typeof(bool));

            return (T)value;
        }

    }
}
