/*
 * Describes one table by its schema, its name and parallel column lists, where the same index in
 * ColumnNames and ColumnTypes refers to the same column.
 */
using System.Collections.Generic;

namespace Valnonex.DataLayer.Common.SqlServer
{
    public class TableStructure
    {
        public TableStructure(string schema, string name)
        {
            Schema = schema;
            Name = name;
        }

        public string Name { get; }
        public string Schema { get; }

        public void AddColumn(string columnName, string columnType)
        {
            _columnNames.Add(columnName);
            // Types are stored in lower case, so "NVarChar" becomes "nvarchar"; a null type throws
            // before anything is added, which keeps both lists the same length.
            _columnTypes.Add(columnType.ToLower());
        }

        readonly List<string> _columnNames = new List<string>();
        readonly List<string> _columnTypes = new List<string>();

        /// <summary>
        /// Both properties return the underlying lists themselves rather than copies.
        /// </summary>
        public IList<string> ColumnNames => _columnNames;
        public IList<string> ColumnTypes => _columnTypes;
    }
}
