using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser
{
    public class DataRowEntityParser
    {
        /// <summary>
        /// Converts the rows to a Enumerable.
        /// </summary>
        /// <typeparam name="T"> The type of the managed object</typeparam>
        /// <param name="rowsCollection"> The rows collection. </param>
        /// <returns> The generic object collection</returns>
        public static IEnumerable<T> Convert<T>(DataRowCollection rowsCollection) where T : class, new()
        {
            if (rowsCollection == null) throw new ArgumentNullException("rowsCollection");
            var entities = new List<T>();

            // An empty collection gives an empty list, and the column lookup on row 0 is skipped.
            if (rowsCollection.Count == 0) return entities;

            var propertiesDictionary = TypePropertiesProvider.GetTypeProperties<T>();
            // All rows in a collection share one table, so the columns of the first row serve
            // every row.
            var columns = rowsCollection[0].Table.Columns;

            foreach (DataRow row in rowsCollection)
            {
                entities.Add(ConvertRow<T>(row, propertiesDictionary, columns));
            }

            return entities;
        }
        /// <summary>
        /// Converts the row to an entity.
        /// </summary>
        /// <typeparam name="T"> The type of the managed object</typeparam>
        /// <param name="row"> The row. </param>
        /// <returns> The entity</returns>
        public static T Convert<T>(DataRow row) where T : class, new()
        {
            if (row == null) throw new ArgumentNullException("row");
            var propertiesDictionary = TypePropertiesProvider.GetTypeProperties<T>();
            var columns = row.Table.Columns;
            return ConvertRow<T>(row, propertiesDictionary, columns);
        }

        /// <summary>
        /// Columns with no matching property are skipped; properties with no matching column keep
        /// their default value from new T().
        /// </summary>
        private static T ConvertRow<T>(DataRow row, Dictionary<string, PropertyInfo> propertiesDictionary, DataColumnCollection columns) where T : class, new()
        {
            var newEntity = new T();

            foreach (DataColumn column in columns)
            {
                // Property keys are stored lowercased, so the column name is lowercased to match,
                // e.g. "LicenseId" finds licenseid.
                if (!propertiesDictionary.ContainsKey(column.ColumnName.ToLower()))
                    continue;

                var propertyInfo = propertiesDictionary[column.ColumnName.ToLower()];
                // A property type with no converter throws ArgumentException, which stops the
                // whole conversion.
                var value = RowParserHelper.GetColumnParsedValue(propertyInfo.PropertyType, row[column.ColumnName]);
                propertyInfo.SetValue(newEntity, value);
            }
            return newEntity;
        }
    }
}
