/*
 * Records each Write call, in order, as a name, an inferred DbType and a value. HasColumn always
 * answers true, so an object writing through it never has a column refused;
 * DataSetWriteContext.InsertRelationRow later copies only the names that exist in the target
 * table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Collects the written column values of a relation row. They are later
    /// copied into the target row by column name.
    /// </summary>
    internal sealed class DictionaryWriter : ISchemaRowWriter
    {
        internal List<(String Name, DbType DbType, Object Value)> Columns { get; } = new List<(String Name, DbType DbType, Object Value)>();

        public Boolean HasColumn(String columnName) => true;

        public void Write(String columnName, Object value)
        {
            // Enum values are stored as their Int32 value, and type inference then sees that
            // Int32.
            if (value is Enum)
                value = Convert.ToInt32(value);

            // A null value is stored as DBNull.Value and recorded with DbType.String.
            Columns.Add((columnName, InferDbType(value), value ?? DBNull.Value));
        }
        private static DbType InferDbType(Object value)
        {
            // Types not listed, such as Decimal or byte arrays, are recorded as DbType.Object.
            return value switch
            {
                Guid       => DbType.Guid,
                Int32      => DbType.Int32,
                Int64      => DbType.Int64,
                String     => DbType.String,
                DateTime   => DbType.DateTime,
                Boolean    => DbType.Boolean,
                null       => DbType.String,
                _           => DbType.Object,
            };
        }
    }
}
