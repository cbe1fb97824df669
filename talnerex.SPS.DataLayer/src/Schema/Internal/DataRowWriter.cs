using System;
using System.Data;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Writes schema values into a DataRow of a schema table; enums are stored as their Int32
    /// value and null as DBNull, like <see cref="DictionaryWriter"/>.
    /// </summary>
    internal sealed class DataRowWriter : ISchemaRowWriter
    {
        private readonly DataRow _row;

        internal DataRowWriter(DataRow row)
        {
            _row = row;
        }

        public bool HasColumn(string columnName) => _row.Table.Columns.Contains(columnName);

        public void Write(string columnName, object value)
        {
            if (value is Enum)
                value = Convert.ToInt32(value);
            _row[columnName] = value ?? DBNull.Value;
        }
    }
}
