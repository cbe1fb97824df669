/*
 * Builds one entity of type T from an ObjectReaderResult. Each column of its ResultTable is
 * matched to a property by lower-cased column name, and the cell value is converted through
 * RowParserHelper.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser
{
    internal static class ObjectReaderResultEntityParser
    {
        public static T Convert<T>(ObjectReaderResult row) where T : class, new()
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var instance = new T();
            var entityProperties = TypePropertiesProvider.GetTypeProperties<T>();

            var columns = row.ResultTable.Columns;
            foreach (DataColumn column in columns)
            {
                // Lookup uses the lower-cased column name, so matching depends on the property
                // dictionary keys being lower-case. Columns with no matching property are skipped,
                // and properties with no column keep the value new T() gave them.
                if (!entityProperties.ContainsKey(column.ColumnName.ToLower()))
                    continue;

                var propertyInfo = entityProperties[column.ColumnName.ToLower()];
                // A property type RowParserHelper does not support makes this throw
                // ArgumentException.
                var value = RowParserHelper.GetColumnParsedValue(propertyInfo.PropertyType, row[column.ColumnName]);
                propertyInfo.SetValue(instance, value);
            }
            return instance;
        }
    }
}
