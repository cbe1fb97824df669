/*
 * Serializes a DataSet as one entry per table, each holding that table's rows as a JsonDataRow
 * array. Deserializing rebuilds each table from those rows, taking the columns from each row's own
 * one-row table.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// A data set sent as one JSON object: each table becomes a member named after the table that
    /// holds its rows as JsonDataRow objects.
    /// </summary>
    [Serializable]
    public class JsonDataSet : ISerializable
    {
        public JsonDataSet(DataSet dataSet)
        {
            DataSet = dataSet;
        }

        protected JsonDataSet(SerializationInfo info, StreamingContext context)
        {
            DataSet = new DataSet();
            foreach (SerializationEntry entry in info)
            {
                // Each serialized entry becomes a table named after the entry.
                var table = DataSet.Tables.Add(entry.Name);
                foreach (JsonDataRow row in (IEnumerable)entry.Value)
                {
                    foreach (DataColumn column in row.Row.Table.Columns)
                    {
                        // A column is added the first time any row carries it, typed from that
                        // row, so a column whose first value was empty is typed object.
                        if (!table.Columns.Contains(column.ColumnName))
                        {
                            table.Columns.Add(column.ColumnName, column.DataType);
                        }
                    }
                    var newRow = table.NewRow();
                    foreach (DataColumn column in row.Row.Table.Columns)
                    {
                        // Values are copied by column name because the row belongs to another
                        // table; columns this row lacks stay DBNull in the new row.
                        newRow[column.ColumnName] = row.Row[column];
                    }
                    table.Rows.Add(newRow);
                }
            }
        }

        public DataSet DataSet { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (DataTable table in DataSet.Tables)
            {
                var rows = new JsonDataRow[table.Rows.Count];
                for (var i = 0; i < rows.Length; i++)
                {
                    rows[i] = new JsonDataRow(table.Rows[i]);
                }
                info.AddValue(table.TableName, rows);
            }
        }
    }
}
