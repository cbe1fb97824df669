using System;
using System.Data;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// A data row sent as one JSON object: each column becomes a member named after the column,
    /// an empty value is sent as DBNull. A received row is rebuilt in a table of its own.
    /// </summary>
    [Serializable]
    public class JsonDataRow : ISerializable
    {
        public JsonDataRow(DataRow row)
        {
            Row = row;
        }

        protected JsonDataRow(SerializationInfo info, StreamingContext context)
        {
            var table = new DataTable();
            var values = new object[info.MemberCount];
            var i = 0;
            foreach (SerializationEntry entry in info)
            {
                var value = entry.Value ?? DBNull.Value;
                table.Columns.Add(entry.Name, value is DBNull ? typeof(object) : value.GetType());
                values[i++] = value;
            }
            Row = table.Rows.Add(values);
        }

        public DataRow Row { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (DataColumn column in Row.Table.Columns)
            {
                info.AddValue(column.ColumnName, Row[column]);
            }
        }
    }
}
