/*
 * Turns data commands into SQL and runs them in a transaction. Visits of table-based insert,
 * update and delete commands only record the instruction. Execute then creates fresh DbCommands,
 * prepares update, insert and delete text with "@VarN" parameters bound to DataRow columns and row
 * versions, and passes the changed rows to a data adapter with a table mapping. Visits of
 * query-based update and delete commands instead write their SQL into the shared StringBuilder,
 * which is exposed through CommandBuilder. Each prepare step also collects protected IDs into two
 * lists, and UpdateProtectionState uses them to mark SchemaDataProtection rows as Customized.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
using talnerex.SPS.DataLayer.Security;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql {
    internal class DataCommandSqlBuilder: DataCommandVisitor {

        private readonly StringBuilder _commandBuilder;
        private readonly SPSParameterCollection _parameters;
        /// <summary>
        /// Filled by GetProtectedIds during each prepare step; UpdateProtectionState matches these
        /// IDs against the CiId column directly.
        /// </summary>
        private readonly List<Guid> _protectedUsedInTypes = new List<Guid>();
        /// <summary>
        /// Also filled by GetProtectedIds; UpdateProtectionState matches these IDs against the DdId
        /// column and the CiId rows linked to it.
        /// </summary>
        private readonly List<Guid> _protectedIds = new List<Guid>();
        /// <summary>
        /// Set true by a Visit of a table command with changed rows; Execute takes the adapter path
        /// only when it is true.
        /// </summary>
        private bool _singleAdapterCommand;
        private DbCommand _updateCommand;
        private DbCommand _insertCommand;
        private DbCommand _deleteCommand;
        /// <summary>
        /// Database of the last instruction that reached this point in its prepare step;
        /// UpdateProtectionState uses it to address the protection table.
        /// </summary>
        private string _dbName;
        private DataTableMapping _tableMapping;
        private DataRow[] _changedRows;
        DataCommandDataTableUpdate _updateInstruction;
        private DataCommandDataTableDelete _deleteinstruction;
        private DataCommandDataTableInsert _insertInstruction;

        /// <summary>
        /// Owns its own builder and parameters; _singleAdapterCommand starts false.
        /// </summary>
        public DataCommandSqlBuilder() {
            _commandBuilder = new StringBuilder();
            _parameters = new SPSParameterCollection();
            _singleAdapterCommand = false;
        }

        /// <summary>
        /// Shares the caller's builder and parameters, so query text and parameters produced by the
        /// Visit overloads land directly in the caller's objects.
        /// </summary>
        public DataCommandSqlBuilder(StringBuilder commandBuilder, SPSParameterCollection parameters) {
            _commandBuilder = commandBuilder;
            _parameters = parameters;
        }

        /// <summary>
        /// Each Prepare method resets _singleAdapterCommand, and _changedRows when its instruction has changed rows, so after
        /// PrepareCommandsFromInstructions they describe only the last instruction that had changed
        /// rows, and _tableMapping is its mapping.
        /// </summary>
        public void Execute(SPSTransactionSql transaction) {
            if (_singleAdapterCommand) {
                using (var adapter = transaction.GetAdapter()) {
                    _tableMapping = null;
                    InitCommands(transaction);
                    PrepareCommandsFromInstructions(transaction);

                    // Leaving here returns from Execute itself, so UpdateProtectionState is not
                    // reached in this case.
                    if (_changedRows.Length == 0 || _tableMapping == null)
                        return;

                    adapter.InsertCommand = _insertCommand;
                    adapter.UpdateCommand = _updateCommand;
                    adapter.DeleteCommand = _deleteCommand;
                    // The mapping links the database table and column names to the DataTable and
                    // its columns, so the adapter reads parameter values from the right columns
                    // and writes returned values back.
                    adapter.TableMappings.Add(_tableMapping);
                    adapter.Update(_changedRows);
                }
            }

            UpdateProtectionState(transaction);
        }

        private void UpdateProtectionState(SPSTransactionSql transaction) {
            // Indexed in parallel with whereIds: list 0 uses the first filter and list 1 uses the
            // second.
            List<Guid>[] protecteds = new List<Guid>[] { _protectedUsedInTypes, _protectedIds };
            // The second filter also matches every CiId that the protection table lists for the
            // given DdId, so the related rows are marked together with the DdId row.
            var whereIds = new string[] {
                String.Format("[{0}] = @ID", DataProtectionLoader.CiIdColumnName),
                String.Format("([{0}] IN (SELECT {0} FROM [{1}].dbo.SchemaDataProtection WHERE [{2}] = @ID) OR [{2}] = @ID)", DataProtectionLoader.CiIdColumnName, _dbName, DataProtectionLoader.DdIdColumnName)
            };

            // One command is reused for all IDs, and each pass supplies its own @ID parameter.
            var cmd = new CommandFabric().GetCommand(transaction, _dbName);
            for (var i = 0; i < 2; ++i) {
                foreach (Guid ciId in protecteds[i]) {
                    DbParameter param = cmd.CreateParameter("@ID", DbType.Guid, ciId);

                    // The ProtectionState<> filter skips rows already marked Customized, so repeated
                    // calls write nothing new.
                    cmd.ExecuteNonQuery(String.Format("UPDATE [{0}].dbo.SchemaDataProtection SET ProtectionState={1} WHERE {2} AND ProtectionState<>{3}", _dbName, (int) DataProtectionState.Customized, whereIds[i], (int) DataProtectionState.Customized), new[] { param });
                }
            }
        }

        private void InitCommands(SPSTransactionSql transaction) {
            _insertCommand = GetCommand(transaction);
            _updateCommand = GetCommand(transaction);
            _deleteCommand = GetCommand(transaction);
        }

        /// <summary>
        /// Binds the command to the transaction's connection, transaction and timeout, so adapter
        /// writes take part in that transaction.
        /// </summary>
        private DbCommand GetCommand(SPSTransactionSql transaction) {
            var command = transaction.SqlConnection.CreateCommand();
            command.CommandTimeout = transaction.CommandTimeout;
            command.Transaction = transaction.SqlTransaction;
            command.Connection = transaction.SqlConnection;
            return command;
        }

        private void PrepareCommandsFromInstructions(SPSTransactionSql transaction) {
            PrepareUpdateCommand(transaction);
            PrepareInsertCommand(transaction);
            PrepareDeleteCommand(transaction);
        }

        /// <summary>
        /// Builds the adapter's update command from the changed columns of the recorded update
        /// instruction; it returns early, leaving _singleAdapterCommand false, when there is no
        /// instruction, no changed row or no changed column.
        /// </summary>
        private void PrepareUpdateCommand(SPSTransactionSql transaction) {
            _commandBuilder.Length = 0;
            _parameters.Clear();
            _singleAdapterCommand = false;

            if (_updateInstruction == null)
                return;

            // Set before the column check, so _changedRows can hold rows even when no command text
            // is produced.
            _changedRows = _updateInstruction.GetChangedRows();

            if (_changedRows.Length == 0)
                return;

            var changedColumns = _updateInstruction.GetChangedColumns();

            if (0 == changedColumns.Count)
                return;

            // Any protected changed column throws before any SQL or mapping is built.
            foreach (var changedColumn in changedColumns) {
                if (_updateInstruction.IsColumnUpdateProtected(changedColumn)) {
                    throw new SPSSecurityException(typeof(DataCommandSqlBuilder), "SecurityTableColumn", changedColumn.ColumnName, _updateInstruction.TableName);
                }
            }

            _updateInstruction.CheckDataChangesNotProtected();
            _updateInstruction.GetProtectedIds(_protectedUsedInTypes, _protectedIds);

            _dbName = _updateInstruction.DBName;

            _singleAdapterCommand = true;
            // Reset to None so a command from a previous prepare does not keep
            // FirstReturnedRecord; the timestamp branch sets it again.
            _updateCommand.UpdatedRowSource = UpdateRowSource.None;
            _tableMapping = new DataTableMapping(_updateInstruction.TableName, _updateInstruction.Table.TableName);
            _commandBuilder.AppendFormat("UPDATE {0}.[{1}].[{2}] SET ", _updateInstruction.DBName, _updateInstruction.DBSchemaName, _updateInstruction.TableName);

            // Counts the parameters so each gets a unique name. Example with changed columns A and
            // B and a timestamp TS: "SET [A]=@Var0, [B]=@Var1 WHERE [PK]=@Var2 AND [TS]=@Var3;
            // SELECT [TS] FROM ... WHERE [PK]=@Var2".
            var colCount = 0;
            foreach (var col in changedColumns) {
                if (colCount > 0) {
                    _commandBuilder.Append(", ");
                }

                _commandBuilder.Append(CreateEqualStatement(_updateInstruction, colCount, col, DataRowVersion.Current));
                _tableMapping.ColumnMappings.Add(_updateInstruction.GetDbColumnName(col), col.ColumnName);
                colCount++;
            }

            _commandBuilder.Append(" WHERE ");

            // Uses the Original version, so the row is found by the key it was loaded with even if
            // the key was edited.
            var origPrimKeyWhereClause = CreateEqualStatement(_updateInstruction, colCount, _updateInstruction.PrimaryKeyColumn, DataRowVersion.Original);
            colCount++;
            _tableMapping.ColumnMappings.Add(_updateInstruction.GetDbColumnName(_updateInstruction.PrimaryKeyColumn), _updateInstruction.PrimaryKeyColumn.ColumnName);

            _commandBuilder.Append(origPrimKeyWhereClause);

            // The original timestamp in the WHERE clause makes the update match nothing when the
            // row changed in the meantime, which DataAdapter.Update reports as a concurrency
            // violation.
            if (_updateInstruction.TimeStampColumn != null) {
                _commandBuilder.Append(" AND ");
                _commandBuilder.Append(CreateEqualStatement(_updateInstruction, colCount, _updateInstruction.TimeStampColumn, DataRowVersion.Original));

                // Reuses the primary key clause text, so @Var2 in the example appears twice but is
                // bound only once.
                _commandBuilder.AppendFormat("; SELECT [{0}] FROM {1}.[{2}].[{3}] WHERE {4}", _updateInstruction.GetDbColumnName(_updateInstruction.TimeStampColumn), _updateInstruction.DBName, _updateInstruction.DBSchemaName, _updateInstruction.TableName, origPrimKeyWhereClause);
                // FirstReturnedRecord makes the adapter copy the re-read timestamp back into the
                // DataRow.
                _updateCommand.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
                _tableMapping.ColumnMappings.Add(_updateInstruction.GetDbColumnName(_updateInstruction.TimeStampColumn), _updateInstruction.TimeStampColumn.ColumnName);
            }

            _updateCommand.CommandText = _commandBuilder.ToString();
            _commandBuilder.Length = 0;

            // Attaches the parameters collected while building the text; the next prepare step
            // clears the collection first.
            _parameters.AddParametersToCommand(_updateCommand); 
        }

        public override void Visit(DataCommandDataTableUpdate instruction) {
            _updateInstruction = instruction;
            // Unlike the insert and delete visits, this assignment replaces any earlier true value
            // instead of OR-ing with it.
            _singleAdapterCommand = _updateInstruction.GetChangedRows().Length != 0;
        }

        /// <summary>
        /// Builds the adapter's insert command over all insertable columns of the DataTable; it
        /// returns early, leaving _singleAdapterCommand false, when there is no instruction or no
        /// changed row.
        /// </summary>
        private void PrepareInsertCommand(SPSTransactionSql transaction) {
            _commandBuilder.Length = 0;
            _parameters.Clear();
            _singleAdapterCommand = false;

            if (_insertInstruction == null)
                return;

            if (0 == _insertInstruction.GetChangedRows().Length )
                return;

            _changedRows = _insertInstruction.GetChangedRows();

            // A non-empty result names a protected attribute, and that name is passed to the
            // exception.
            if (!String.IsNullOrEmpty(_insertInstruction.InsertProtectedAttribute(_changedRows))) {
                throw new SPSSecurityException(typeof(DataCommandSqlBuilder), "SecurityTableColumn", _insertInstruction.InsertProtectedAttribute(_changedRows), _insertInstruction.TableName);
            }

            _insertInstruction.CheckDataChangesNotProtected();
            _insertInstruction.GetProtectedIds(_protectedUsedInTypes, _protectedIds);

            _dbName = _insertInstruction.DBName;

            _singleAdapterCommand = true;
            _insertCommand.UpdatedRowSource = UpdateRowSource.None;
            _tableMapping = new DataTableMapping(_insertInstruction.TableName, _insertInstruction.Table.TableName);

            _singleAdapterCommand = true;

            _commandBuilder.AppendFormat("INSERT INTO {0}.[{1}].[{2}] ", _insertInstruction.DBName, _insertInstruction.DBSchemaName, _insertInstruction.TableName );

            var colCount = 0;
            var columnBuilder = new StringBuilder();
            var valuesBuilder = new StringBuilder();

            // Walks the DataTable's columns in order and skips those CanBeInserted rejects.
            // Example with columns ID and Name: "INSERT INTO db.[s].[t]  ([ID], [Name]) VALUES
            // (@Var0, @Var1) ".
            foreach (DataColumn col in _insertInstruction.Table.Columns) {
                if (!_insertInstruction.CanBeInserted(col))
                    continue;

                if (colCount > 0) {
                    columnBuilder.Append(", ");
                    valuesBuilder.Append(", ");
                }

                columnBuilder.Append("[");
                columnBuilder.Append(_insertInstruction.GetDbColumnName(col));
                columnBuilder.Append("]");

                valuesBuilder.Append( CreateVariableForColumn(_insertInstruction, colCount, col, DataRowVersion.Current));
                _tableMapping.ColumnMappings.Add(_insertInstruction.GetDbColumnName(col), col.ColumnName);
                colCount++;
            }

            _commandBuilder.AppendFormat( " ({0}) VALUES ({1}) ", columnBuilder, valuesBuilder);

            //if we need to request a column value after the insert operation
            if (_insertInstruction.RequestColumnsAfterCommand.Count != 0) {
                var primKeyWhereClause = CreateEqualStatement(_insertInstruction, colCount, _insertInstruction.PrimaryKeyColumn, DataRowVersion.Current);
                colCount++;

                _commandBuilder.Append("; SELECT " );
                var first = true;
                foreach (var col in _insertInstruction.RequestColumnsAfterCommand) {
                    if(!first) _commandBuilder.Append(", ");
                    first = false;
                    _commandBuilder.AppendFormat("[{0}]", _insertInstruction.GetDbColumnName(col));

                    // The insert loop may already have mapped this column, so it is mapped only
                    // once.
                    if (!_tableMapping.ColumnMappings.Contains(_insertInstruction.GetDbColumnName(col))) {
                        _tableMapping.ColumnMappings.Add(_insertInstruction.GetDbColumnName(col), col.ColumnName);
                    }
                }

                _commandBuilder.AppendFormat( " FROM {0}.[{1}].[{2}] WHERE {3}", _insertInstruction.DBName, _insertInstruction.DBSchemaName, _insertInstruction.TableName, primKeyWhereClause);
                _insertCommand.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
            }
            
            _insertCommand.CommandText = _commandBuilder.ToString();
            _commandBuilder.Length = 0;

            _parameters.AddParametersToCommand(_insertCommand); 
        }

        private void PrepareDeleteCommand(SPSTransactionSql transaction) {
            _commandBuilder.Length = 0;
            _parameters.Clear();
            _singleAdapterCommand = false;

            if (_deleteinstruction == null)
                return;
            if (0 == _deleteinstruction.GetChangedRows().Length)
                return;

            _changedRows = _deleteinstruction.GetChangedRows();

            // A non-empty value names a protected attribute and aborts before any SQL is built.
            if (!String.IsNullOrEmpty(_deleteinstruction.DeleteProtectedAttribute)) {
                throw new SPSSecurityException(typeof(DataCommandSqlBuilder), "SecurityTableColumn", _deleteinstruction.DeleteProtectedAttribute, _deleteinstruction.TableName);
            }

            _deleteinstruction.CheckDataChangesNotProtected();
            _deleteinstruction.GetProtectedIds(_protectedUsedInTypes, _protectedIds);

            _dbName = _deleteinstruction.DBName;

            _singleAdapterCommand = true;
            _deleteCommand.UpdatedRowSource = UpdateRowSource.None;
            _tableMapping = new DataTableMapping(_deleteinstruction.TableName, _deleteinstruction.Table.TableName);
            _commandBuilder.AppendFormat("DELETE {0}.[{1}].[{2}] ", _deleteinstruction.DBName, _deleteinstruction.DBSchemaName, _deleteinstruction.TableName);
            _commandBuilder.Append(" WHERE ");

            var colCount = 0;
            var origPrimKeyWhereClause = CreateEqualStatement(_deleteinstruction, colCount, _deleteinstruction.PrimaryKeyColumn, DataRowVersion.Original);
            colCount++;

            _tableMapping.ColumnMappings.Add(_deleteinstruction.GetDbColumnName(_deleteinstruction.PrimaryKeyColumn), _deleteinstruction.PrimaryKeyColumn.ColumnName);
            _commandBuilder.Append(origPrimKeyWhereClause);

            if (_deleteinstruction.TimeStampColumn != null) {
                _commandBuilder.Append(" AND ");
                _commandBuilder.Append(CreateEqualStatement(_deleteinstruction, colCount, _deleteinstruction.TimeStampColumn, DataRowVersion.Original));
                _tableMapping.ColumnMappings.Add(_deleteinstruction.GetDbColumnName(_deleteinstruction.TimeStampColumn), _deleteinstruction.TimeStampColumn.ColumnName);
            }

            _deleteCommand.CommandText = _commandBuilder.ToString();
            _commandBuilder.Length = 0;

            _parameters.AddParametersToCommand(_deleteCommand); 
        }

        public override void Visit(DataCommandDataTableDelete instruction) {
            _deleteinstruction = instruction;
            // OR-ing keeps a true value set by an earlier visit.
            _singleAdapterCommand = _singleAdapterCommand || _deleteinstruction.GetChangedRows().Length != 0;
        }

        public override void Visit(DataCommandDataTableInsert instruction) {
            _insertInstruction = instruction;
            _singleAdapterCommand = _singleAdapterCommand || _insertInstruction.GetChangedRows().Length != 0;
        }

        public override void Visit(DataCommand instruction) {
            throw new Exception("The method or operation is not implemented");
        }

        /// <summary>
        /// Appends a DELETE for the query's where expression to the shared builder, using the alias
        /// T-0 and no TOP limit; a delete-protected table throws first.
        /// </summary>
        public override void Visit(DataCommandQueryDelete instruction) {
            if (instruction.IsDeleteProtected()) {
                throw new SPSSecurityException( typeof(DataCommandSqlBuilder), "SecurityTable", instruction.TableName);
            }

            CreateDeleteQueryText(instruction.TableName, instruction.DBName, instruction.DBSchemaName, instruction.WhereExpression, "T-0", 0);
        }

        /// <summary>
        /// Appends an UPDATE built from the value pairs and where expression to the shared builder,
        /// with no TOP limit; an update-protected table throws first.
        /// </summary>
        public override void Visit(DataCommandQueryUpdate instruction) {
            if (instruction.IsUpdateProtected()) {
                throw new SPSSecurityException(typeof(DataCommandSqlBuilder), "SecurityTable", instruction.TableName);
            }

            CreateUpdateWithQueryText(instruction.TableName, instruction.DBName, instruction.DBSchemaName, instruction.ValuePairs, instruction.WhereExpression, 0);
        }

        /// <summary>
        /// Example with topClause 5 and one pair (Name, expr): "UPDATE TOP (5) ST SET
        /// [Name]=&lt;expr&gt; FROM &lt;joins&gt; WHERE &lt;where&gt;"; a topClause of zero or less
        /// omits TOP.
        /// </summary>
        public void CreateUpdateWithQueryText(string targetTable, string targetDB, string targetDBSchema, List<ValueTuple<string, BaseExpression>> values, BaseExpression whereExpression, int topClause) {
            // A null table, or null or empty value pairs, throws before anything is appended.
            if (targetTable == null || values == null || values.Count == 0) {
                throw new SQLConnectorException(typeof(DataCommandSqlBuilder), "UpdateIllegalQueryArguments");
            }

            if (topClause > 0) {
                _commandBuilder.AppendFormat("UPDATE TOP ({0}) ST SET ", topClause);
            }
            else {
                _commandBuilder.Append("UPDATE ST SET ");    
            }

            var exprBuilder = new ExpressionStatementBuilder(targetTable, targetDB, targetDBSchema, "ST", _parameters, DbContext.Add);

            bool first = true;
            for (int i = 0; i < values.Count; i++) {
                if( !first) _commandBuilder.Append( ", ");
                _commandBuilder.Append("[");
                _commandBuilder.Append(values[i].Item1);
                _commandBuilder.Append("]=");
                exprBuilder.BuildStatement(values[i].Item2, _commandBuilder);
                first = false;
            }

            _commandBuilder.Append(" FROM ");
            StringBuilder bldrWhere = null;
            // The where statement is built before the join text is appended, so any joins the
            // where expression adds are part of the FROM clause.
            if (whereExpression != null) {
                bldrWhere = exprBuilder.BuildStatement(whereExpression);
            }

            //The expression builder will add a join descriptor on the target table if the update needs a join/cascade
            _commandBuilder.Append(exprBuilder.JoinStringBuilder);

            // An empty where result leaves the update without a WHERE clause.
            if (bldrWhere != null && bldrWhere.Length != 0) {
                _commandBuilder.AppendFormat(" WHERE {0}", bldrWhere);
            }
        }

        public void CreateDeleteQueryText(string tableName, string tableDatabase, string tableDatabaseSchema, BaseExpression whereExpression, string tableAlias, int topClause) {
            var exprBuilder = new ExpressionStatementBuilder(tableName, tableDatabase, tableDatabaseSchema, tableAlias, _parameters, DbContext.Add);

            //clear the join builder as we need it to to append a join condition, this is handled now in the whereBuilder
            exprBuilder.JoinStringBuilder.Length = 0;

            // Built after the join text is cleared, so the join text holds only what the where
            // expression adds.
            var whereBuilder = exprBuilder.BuildStatement(whereExpression);

            if (topClause > 0) {
                _commandBuilder.AppendFormat("DELETE TOP ({0}) ", topClause);
            }
            else {
                _commandBuilder.Append("DELETE ");         
            }

            // Example with alias T-0: "DELETE [db].[s].[t] FROM [db].[s].[t] [T-0] <joins> WHERE
            // <where>", with "TOP (n) " after DELETE when topClause is positive.
            _commandBuilder.AppendFormat("[{0}].[{1}].[{2}] FROM [{0}].[{1}].[{2}] [{5}] {3} WHERE {4}", tableDatabase, tableDatabaseSchema, tableName, exprBuilder.JoinStringBuilder, whereBuilder, tableAlias);
        }

        public StringBuilder CommandBuilder {
            get { return _commandBuilder; }
        }

        public bool SingleAdapterCommand {
            get { return _singleAdapterCommand; }
        }

        //the var count is the number of vars inserted in the _commands that's needed to build
        //unique vars names if there is more than one var
        private string CreateEqualStatement(DataCommandDataTable instruction, int varCount, DataColumn changedColumn, DataRowVersion rowVersion) {
            var variableName = CreateVariableForColumn(instruction, varCount, changedColumn, rowVersion);
            return "[" + instruction.GetDbColumnName(changedColumn) + "]=" + variableName;
        }

        private string CreateVariableForColumn(DataCommandDataTable instruction, int varCount, DataColumn changedColumn, DataRowVersion rowVersion) {
            var variableName = "@Var" + varCount.ToString();
            AttributeType type = instruction.GetAttributeType(changedColumn);
            int maxLength = instruction.GetAttributeMaxLength(changedColumn);
            DbType dbType = SqlConnectorCreator.GetDbTypeForSPSType(type, ref maxLength);

            SPSParameter param = _parameters.Add(variableName, changedColumn.ColumnName, dbType, maxLength);
            param.SourceVersion = rowVersion;
            return variableName;
        }
    }
}
