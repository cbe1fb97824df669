using System;
using System.Data;

namespace Valnonex.Common
{
    /// <summary>
    /// Every getter returns a Result instead of throwing when the column does not exist.
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public static Result<T> GetValue<T>(this DataRow row, string columnName, T defaultValue = default(T))
        {
            var t = row.Table;
            if(!t.Columns.Contains(columnName))
            {
                return Result.Error<T>(new ArgumentException("Class " + t.TableName + " does not contain attribute " + columnName + "!"));
            }
            // A DBNull value gives the default; otherwise Field<T> needs the stored type to match
            // T or it throws.
            return Result.Ok(row.IsNull(columnName) ? defaultValue : row.Field<T>(columnName));
        }

        /// <summary>
        /// Gets the String.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">(Optional parameter) Defines the <c>default</c> value whether <c>row.Field(columnName)</c> <c>IsNull</c></param>
        /// <returns></returns>
        public static Result<string> GetString(this DataRow row, string columnName, string defaultValue = null)
        {
            return row.GetValue<string>(columnName, defaultValue);
        }
        /// <summary>
        /// Gets the Int32.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">(Optional parameter) Defines the <c>default</c> value whether <c>row.Field(columnName)</c> <c>IsNull</c></param>
        /// <returns></returns>
        public static Result<int> GetInt32(this DataRow row, string columnName, int defaultValue = 0)
        {
            return row.GetValue<int>(columnName, defaultValue);
        }

        /// <summary>
        /// Gets the Boolean.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">(Optional parameter) Defines the <c>default</c> value whether <c>row.Field(columnName)</c> <c>IsNull</c></param>
        /// <returns></returns>
        public static Result<bool> GetBoolean(this DataRow row, string columnName, bool defaultValue = false)
        {
            // DataRow.Field<bool> does not support the cast from DBBoolean to Bool. The Method Field<bool> adds the Nullable argument.
            // Then the cast from Nullable<int> to bool is possible
            return row.GetValue<int?>(columnName)
                .ConvertTo(i => i == null ? defaultValue : Convert.ToBoolean(i.Value));
        }        
        /// <summary>
        /// Gets the decimal.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">(Optional parameter) Defines the <c>default</c> value whether <c>row.Field(columnName)</c> <c>IsNull</c></param>
        /// <returns></returns>
        public static Result<decimal> GetDecimal(this DataRow row, string columnName, decimal defaultValue = 0)
        {
            // The column must hold a decimal; other numeric types make Field<decimal> throw.
            return row.GetValue<decimal>(columnName, defaultValue);
        }

        /// <summary>
        /// Gets the Guid.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">(Optional parameter) Defines the <c>default</c> value whether <c>row.Field(columnName)</c> <c>IsNull</c></param>
        /// <returns></returns>
        public static Result<Guid> GetGuid(this DataRow row, string columnName, Guid defaultValue = default(Guid))
        {
            return row.GetValue<Guid>(columnName, defaultValue);
        }

        /// <summary>
        /// Gets the Enum. This Method is only available for non Flag Enums because they are cast to <c>int</c>!
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="defaultValue">(Optional parameter) Defines the <c>default</c> value whether <c>row.Field(columnName)</c> <c>IsNull</c></param>
        /// <returns></returns>
        public static Result<T> GetEnum<T>(this DataRow row, string columnName, T defaultValue = default(T))
            where T : struct
        {
            // The struct constraint cannot require an enum, so this is checked at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Generic type must be an Enum");
            }
            // The value is read as int?, so the column must hold an Int32; any integer is cast to
            // T even if no member has that value.
            return row.GetValue<int?>(columnName)
                .ConvertTo(intValue => intValue == null ? defaultValue : (T) (object) intValue.Value);
        }
    }
}
