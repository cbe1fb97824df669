/*
 * Copies query results from a DbDataReader into a DataSet. Prepare builds the target table through
 * DataSetSchemaCreator, and AddTableMapping appends a TableMapping that pairs result set N with a
 * DataSet table. Fill and FillAsync walk the result sets in order, taking mapping N for result set
 * N, and add each reader row as an accepted DataRow. When GenerateSchema is set, CheckForSchema
 * creates tables and columns named Table, Table1, … from reader metadata and appends their
 * mappings. PrepareFill and PostFill bracket filling: they switch constraint enforcement off and
 * then restore it, reporting row and column errors if restoring fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace talnerex.SPS.DataLayer.Persistence
{
    /// <summary>
    /// Responsible for materialize the returned data of a query to a dataset
    /// </summary>
    public class DataSetMaterializer : IMaterializer
    {
        /// <summary>
        /// The Local DataSet
        /// </summary>
        public DataSet DataSet;

        /// <summary>
        /// The list index is the result-set index that Fill uses. Entries are appended by
        /// AddTableMapping and CheckForSchema and are not removed in this class.
        /// </summary>
        private readonly List<TableMapping> _connectorMappings = new List<TableMapping>();
        /// <summary>
        /// Holds the EnforceConstraints value from before PrepareFill, so PostFill re-enables
        /// enforcement only when it had been on.
        /// </summary>
        private bool _constraintsAreEnabled;

        /// <summary>
        /// The default DataSet uses the invariant culture, so its string comparisons and expression
        /// formatting don't follow the thread culture.
        /// </summary>
        public DataSetMaterializer()
            : this(new DataSet { Locale = CultureInfo.InvariantCulture })
        {
        }

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        public DataSetMaterializer(DataSet dataset)
        {
            DataSet = dataset;
        }

        /// <summary>
        /// Gets or sets the Generate Schema property.
        /// </summary>
        public bool GenerateSchema { get; set; }

        #region IMaterializer Members

        /// <summary>
        /// Prepares the dataset schema for the query
        /// </summary>
        public void Prepare(ExpressionQuery query)
        {
            // With no DataSet, nothing is prepared and query.DataSet is left as it was.
            if (DataSet == null)
            {
                return;
            }

            var dataSetSchemaCreator = new DataSetSchemaCreator(DataSet);
            // For report-only queries no primary key is created, so rows may repeat key values
            // without violating a unique constraint.
            dataSetSchemaCreator.MustCreatePrimaryKey = !query.ReportOnlyQuery;
            dataSetSchemaCreator.AddExpressionsToDataSet(query.SelectTableName, query.ColumnExpressions);
            query.DataSet = DataSet;
        }

        /// <summary>
        /// Pre Fill
        /// </summary>
        public void PrepareFill()
        {
            // PrepareFill must run before Fill. If it is skipped, the flag stays false and
            // PostFill never turns enforcement on.
            _constraintsAreEnabled = DataSet.EnforceConstraints;
            DataSet.EnforceConstraints = false;
        }

        /// <summary>
        /// Post Fill
        /// </summary>
        public void PostFill()
        {
            // If enforcement was off before filling, it stays off and the loaded rows are never
            // validated here.
            if (_constraintsAreEnabled == false) return;
            try
            {
                // Turning enforcement on validates every loaded row. If a constraint is violated,
                // the setter throws and marks the offending rows and columns with errors, which
                // the catch block collects.
                DataSet.EnforceConstraints = true;
            }
            catch (Exception exception)
            {
                // The message gets one line per row error and one indented line per column error,
                // e.g. "DataTable: Orders, RowError: …" followed by "DataColumn: Id, ColumnError:
                // …".
                var errorMessageBuilder = new StringBuilder("Error enabling constraints!");
                foreach (DataTable dataTable in DataSet.Tables)
                {
                    foreach (DataRow dataRow in dataTable.GetErrors())
                    {
                        errorMessageBuilder.AppendFormat("\nDataTable: {0}, RowError: {1}", dataTable.TableName, dataRow.RowError);
                        foreach (DataColumn dataColumn in dataRow.GetColumnsInError())
                        {
                            errorMessageBuilder.AppendFormat("\n\tDataColumn: {0}, ColumnError: {1}", dataColumn.ColumnName, dataRow.GetColumnError(dataColumn));
                        }
                    }
                }
                throw new ApplicationException(errorMessageBuilder.ToString(), exception);
            }
        }

        /// <summary>
        /// Fills the dataset.
        /// </summary>
        public void Fill(DbCommand selectCommand, int startRecord = -1, int maxRecords = 0)
        {
            int tableCounter = 0;

            using (DbDataReader reader = selectCommand.ExecuteReader())
            {
                // With GenerateSchema, the first result set's table and mapping are created before
                // the mapping list is read.
                CheckForSchema(tableCounter, reader);

                int rowCounter = 0;
                // Paging applies only when both startRecord and maxRecords are given, e.g. start
                // 20 and max 10 skip rows 0–19, add rows 20–29 and stop at row 30. With maxRecords
                // alone there is no limit. With startRecord alone, only the skip applies.
                int maxRow = maxRecords != 0 && startRecord != -1 ? maxRecords + startRecord : int.MaxValue;

                while (tableCounter < _connectorMappings.Count)
                {
                    TableMapping mapping = _connectorMappings[tableCounter];
                    string datasetTableName = mapping.SelectTableName;
                    DataTable table = DataSet.Tables[datasetTableName];
                    while (reader.Read())
                    {
                        // Breaking out leaves the rest of the result set unread; NextResult then
                        // skips past it.
                        if (rowCounter >= maxRow)
                        {
                            break;
                        }
                        if (startRecord >= 0 && rowCounter < startRecord)
                        {
                            rowCounter++;
                            continue;
                        }
                        DataRow row = mapping.AddRow(reader, table);
                        // AcceptChanges marks the row Unchanged, so it counts as loaded data
                        // rather than a pending insert.
                        row.AcceptChanges();
                        rowCounter++;
                    }
                    // The loop ends when the reader has no further result set or the mappings run
                    // out. Result sets beyond the mapping count are never read.
                    if (reader.NextResult() == false)
                    {
                        break;
                    }
                    tableCounter++;
                    CheckForSchema(tableCounter, reader);
                    rowCounter = 0;
                    // Paging covers only the first result set; later ones are read in full.
                    maxRow = int.MaxValue;
                }
            }
        }

        /// <summary>
        /// Follows the same result-set and mapping walk as Fill, but ignores startRecord and
        /// maxRecords, so every row of each mapped result set is added.
        /// </summary>
        public async Task FillAsync(DbCommand selectCommand, int startRecord = -1, int maxRecords = 0)
        {
            int tableCounter = 0;

            using (DbDataReader reader = await selectCommand.ExecuteReaderAsync())
            {
                CheckForSchema(tableCounter, reader);

                while (tableCounter < _connectorMappings.Count)
                {
                    TableMapping mapping = _connectorMappings[tableCounter];
                    string datasetTableName = mapping.SelectTableName;
                    DataTable table = DataSet.Tables[datasetTableName];
                    while (await reader.ReadAsync())
                    {
                        DataRow row = mapping.AddRow(reader, table);
                        row.AcceptChanges();
                    }

                    if (await reader.NextResultAsync() == false)
                    {
                        break;
                    }

                    tableCounter++;
                    CheckForSchema(tableCounter, reader);
                }
            }
        }

        #endregion

        public void AddTableMapping(ExpressionQuery expressionQuery, int counter)
        {
            // No mapping is added when the DataSet lacks the query's table.
            if (!(DataSet.Tables.Contains(expressionQuery.SelectTableName)))
            {
                return;
            }
            DataTable currentTable = DataSet.Tables[expressionQuery.SelectTableName];
            TableMapping mapping;
            // The counter gives the adapter-style source name: 0 gives "Table" and 2 gives
            // "Table2".
            if (counter > 0)
            {
                mapping = new TableMapping("Table" + counter, expressionQuery.SelectTableName);
            }
            else
            {
                mapping = new TableMapping("Table", expressionQuery.SelectTableName);
            }
            _connectorMappings.Add(mapping);
            foreach (Query.BaseExpression expression in expressionQuery.ColumnExpressions)
            {
                if (!(currentTable.Columns.Contains(expression.DataSetColumnName)))
                {
                    continue;
                }
                // Expressions without a matching column are skipped. The rest use the same name on
                // both sides, and the ordinal -1 makes AddRow look the column up by name.
                mapping.AddColumnMapping(expression.DataSetColumnName, expression.DataSetColumnName, -1);
            }
        }

        private void CheckForSchema(int tableCounter, DbDataReader reader)
        {
            if (GenerateSchema == false)
            {
                return;
            }

            // Result set N gets the table name "Table" for N = 0 and "TableN" otherwise, and that
            // table is both the source and the target.
            string tableName = tableCounter == 0 ? "Table" : "Table" + tableCounter;
            var mapping = new TableMapping(tableName, tableName);
            DataTable dataTable;
            if (!DataSet.Tables.Contains(mapping.SelectTableName))
            {
                dataTable = new DataTable(mapping.SelectTableName);
                DataSet.Tables.Add(dataTable);
            }
            else
            {
                dataTable = DataSet.Tables[mapping.SelectTableName];
                // An existing table that already has columns is kept as is, and no mapping is
                // appended for it.
                if (dataTable.Columns.Count > 0)
                {
                    return;
                }
            }
            _connectorMappings.Add(mapping);
            for (int columnCounter = 0; columnCounter < reader.FieldCount; columnCounter++)
            {
                string sourceColumn = reader.GetName(columnCounter);
                // Empty reader names start as "Column1", and clashes get a numeric suffix. Reader
                // names Id, Id become Id and Id1, and three unnamed fields become Column1, Column2
                // and Column3.
                string dataSetColumn = string.IsNullOrEmpty(sourceColumn) ? "Column1" : sourceColumn;
                int uniqueCounter = 1;
                while (dataTable.Columns.Contains(dataSetColumn))
                {
                    dataSetColumn = string.Format("{0}{1}", string.IsNullOrEmpty(sourceColumn) ? "Column" : sourceColumn, uniqueCounter);
                    uniqueCounter++;
                }
                // The reader ordinal is stored, so AddRow reads by position even when reader names
                // are empty or repeated.
                mapping.AddColumnMapping(sourceColumn, dataSetColumn, columnCounter);
                var columnType = reader.GetFieldType(columnCounter);
                // Falls back to object when the reader reports no field type.
                var dataColumn = dataTable.Columns.Add(dataSetColumn, columnType ?? typeof(object));
                // Generated columns accept DBNull, so null database values load without error.
                dataColumn.AllowDBNull = true;
            }
        }

        private class TableMapping
        {
            /// <summary>
            /// Each tuple holds the reader column name, the DataSet column name and the reader
            /// ordinal, or -1 to resolve by name.
            /// </summary>
            private readonly List<Tuple<string, string, int>> _columnMapping = new List<Tuple<string, string, int>>();

            public TableMapping(string tableName, string selectTableName)
            {
                TableName = tableName;
                SelectTableName = selectTableName;
            }

            public string TableName { get; private set; }
            public string SelectTableName { get; private set; }

            public void AddColumnMapping(string sourceColumn, string dataSetColumn, int ordinal)
            {
                _columnMapping.Add(new Tuple<string, string, int>(sourceColumn, dataSetColumn, ordinal));
            }

            /// <summary>
            /// Builds a System.Data.Common DataTableMapping from the source and target names. The
            /// stored ordinals are not carried over.
            /// </summary>
            public DataTableMapping GetDataTableMapping()
            {
                DataTableMapping result = new DataTableMapping(TableName, SelectTableName);
                _columnMapping.ForEach(m => result.ColumnMappings.Add(m.Item1, m.Item2));
                return result;
            }

            /// <summary>
            /// Fills only the mapped columns of a new row, so other columns keep their defaults,
            /// and appends the row to the table.
            /// </summary>
            public DataRow AddRow(DbDataReader reader, DataTable table)
            {
                var row = table.NewRow();
                foreach (var column in _columnMapping)
                {
                    // A stored ordinal is used as it stands; sources mapped without one (-1) are
                    // resolved by name for each row.
                    int ordinal = column.Item3 >= 0 ? column.Item3 : reader.GetOrdinal(column.Item1);
                    if (reader.IsDBNull(ordinal))
                    {
                        row[column.Item2] = DBNull.Value;
                    }
                    else
                    {
                        row[column.Item2] = reader.GetValue(ordinal);
                    }
                }
                table.Rows.Add(row);
                return row;
            }
        }
    }
}
