/*
 * Builds a new T from one ObjectReaderResult by matching the result table's column names to T's
 * public property names. GetColumnParsedValue turns each matching cell into the property's type.
 * It uses a fixed table of parsers with fallback values for five simple types, parses enums by
 * name and rejects any other type. Columns without a property are ignored, and properties without
 * a column keep the values set by T's constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Valnonex.Common;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
    internal class DataRowToObjectConverter
    {
        public static T Convert<T>(ObjectReaderResult row) where T : class, new()
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            T target = Activator.CreateInstance<T>();
            // The dictionary uses its default comparer, so matching is case-sensitive: a column
            // "name" does not fill a property "Name".
            Dictionary<string, PropertyInfo> properties = typeof(T).GetProperties().ToDictionary(x => x.Name, y => y);

            DataColumnCollection columns = row.ResultTable.Columns;
            foreach (DataColumn column in columns)
            {
                if (!properties.ContainsKey(column.ColumnName)) continue;

                PropertyInfo prop = properties[column.ColumnName];
                // The type lookup is exact, so a property of type int? or long finds no converter
                // and the whole conversion throws an ArgumentException.
                object propValue = GetColumnParsedValue(prop.PropertyType, row[column.ColumnName]); 
                prop.SetValue(target, propValue);
            }
            return target;
        }

        /// <summary>
        /// These are the fallbacks used when a cell can't be parsed: false, an empty string,
        /// Guid.Empty, DateTime.MinValue and 0.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, object>> SimpleTypeConverters = new Dictionary<Type, Func<object, object>>
        {
            { typeof(bool), x => ConvertHelper.ParseBool(x, false) },
            { typeof(string), x => ConvertHelper.ParseString(x, String.Empty) },
            { typeof(Guid), x => ConvertHelper.ParseGuid(x, Guid.Empty) },
            { typeof(DateTime), x => ConvertHelper.ParseDateTime(x, DateTime.MinValue) },
            { typeof(int), x => ConvertHelper.ParseInt(x, 0) },
        };

        private static object GetColumnParsedValue(Type propType, object rowValue)
        {
            Func<object, object> typeConverter;
            if (SimpleTypeConverters.TryGetValue(propType, out typeConverter))
            {
                return typeConverter(rowValue);
            }
            if (propType.IsEnum)
            {
                // Names match without regard to case, so "active" sets a member named Active.
                // Enum.Parse also accepts a numeric string such as "2".
                return Enum.Parse(propType, rowValue.ToString(), true);
            }
            throw new ArgumentException(propType.Name + " is not supported for conversion from DataRow");
        }
    }
}
