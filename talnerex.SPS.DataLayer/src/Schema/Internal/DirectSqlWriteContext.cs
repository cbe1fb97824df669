/*
 * Collects schema row changes as a queue of pending operations and later replays them as
 * single-row parameterized SQL statements through a connector. Insert, Update, Delete and the
 * relation methods only record a PendingSchemaChange, and nothing reaches the database until Flush
 * runs. Flush works in three passes. First it runs every DeleteWhere. Next it runs Inserts,
 * Updates and UpdateWhere operations in queue order. Last it runs Deletes sorted by table
 * priority, and then it empties the queue. Relation table names given in DataSet naming are
 * translated to SQL table names before they are queued.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Persistence.Connector;

using Valnonex.Common;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Write context for minimal-mode schema: issues direct single-row INSERT/UPDATE statements
    /// against the schema meta tables.
    /// </summary>
    internal sealed class DirectSqlWriteContext : ISchemaWriteContext
    {
        private static readonly ILog Log = LogFactory.GetLog();

        /// <summary>Maps DataSet table names to actual SQL table names where they differ.</summary>
        private static readonly Dictionary<string, string> _dataSetToSqlTable = new Dictionary<string, string>
        {
            { "BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex", "SchemaRelation-SchemaObjectAttribute2SchemaDataIndex" },
            { "BasicSchemaObjectClass", "SchemaObjectClass" },
            { "BasicSchemaObjectType", "SchemaObjectType" }
        };

        /// <summary>
        /// Delete priority per SQL table name. Lower value = deleted earlier.
        /// Case-insensitive. Unknown tables fall back to the back of the order.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, int> _deletePriority =
            new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase)
            {
                ["SchemaDataAttribute"]                        = 0,
                ["SchemaDataTable"]                            = 1,
                ["SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex"] = 2,
                ["SchemaRelation-SchemaObjectAttribute2SchemaDataIndex"]          = 2,
            };

        /// <summary>
        /// Operations in the order they were requested; that order is kept within each Flush pass
        /// and between Deletes of equal priority.
        /// </summary>
        private readonly List<PendingSchemaChange> _pending = new List<PendingSchemaChange>();

        private static int GetDeletePriority(string tableName)
        {
            return _deletePriority.TryGetValue(tableName, out var priority) ? priority : 100000;
        }

        /// <summary>
        /// The object writes its basic schema info and then its own columns into one
        /// DictionaryWriter, and the insert is queued before SaveAdditionalInfo is called with this
        /// context. Any inserts or updates that method queues therefore follow the object's own
        /// insert within the same Flush pass.
        /// </summary>
        public void Insert(BasicSchemaClass schemaObject)
        {
            var writer = new DictionaryWriter();
            schemaObject.WriteBasicSchemaInfo(writer);
            schemaObject.SaveSelf(writer);
            _pending.Add(new PendingSchemaChange(OperationType.Insert, schemaObject.SqlTableName, schemaObject.ID, writer.Columns));
            schemaObject.SaveAdditionalInfo(this);
        }

        /// <summary>
        /// Collects columns the same way as Insert; ExecuteUpdate later drops the ID column from
        /// the SET list and filters on schemaObject.ID instead.
        /// </summary>
        public void Update(BasicSchemaClass schemaObject)
        {
            var writer = new DictionaryWriter();
            schemaObject.WriteBasicSchemaInfo(writer);
            schemaObject.SaveSelf(writer);
            _pending.Add(new PendingSchemaChange(OperationType.Update, schemaObject.SqlTableName, schemaObject.ID, writer.Columns));
            schemaObject.SaveAdditionalInfo(this);
        }

        /// <summary>
        /// Queues a one-column UPDATE keyed by schemaObject.ID, without SaveSelf or SaveAdditionalInfo.
        /// </summary>
        public void Update(BasicSchemaClass schemaObject, string columnName, object value)
        {
            var writer = new DictionaryWriter();
            writer.Write(columnName, value);
            _pending.Add(new PendingSchemaChange(OperationType.Update, schemaObject.SqlTableName, schemaObject.ID, writer.Columns));
        }

        public void Delete(BasicSchemaClass schemaObject)
        {
            // No columns are captured; the row is identified by ID alone and is removed only in
            // the last Flush pass.
            _pending.Add(new PendingSchemaChange(OperationType.Delete, schemaObject.SqlTableName, schemaObject.ID, null));
        }

        public void InsertRelationRow(string tableName, DictionaryWriter columns)
        {
            if (_dataSetToSqlTable.TryGetValue(tableName, out var sqlTable))
                tableName = sqlTable;

            // If no column is named exactly "ID" (a case-sensitive match here), the change keeps
            // Guid.Empty, which ExecuteInsert never reads. The unboxing cast throws
            // InvalidCastException if the ID value is not a Guid.
            var id = Guid.Empty;
            foreach (var col in columns.Columns)
                if (col.Name == "ID") { id = (Guid)col.Value; break; }

            _pending.Add(new PendingSchemaChange(OperationType.Insert, tableName, id, columns.Columns));
        }

        public void DeleteRelationRows(string tableName, string columnName, Guid value)
        {
            if (_dataSetToSqlTable.TryGetValue(tableName, out var sqlTable))
                tableName = sqlTable;

            // Queued as DeleteWhere, so it runs in Flush's first pass before any insert, whenever
            // it was requested.
            _pending.Add(new PendingSchemaChange(tableName, columnName, value));
        }

        public void ClearColumn(string tableName, string columnName, Guid value)
        {
            if (_dataSetToSqlTable.TryGetValue(tableName, out var sqlTable))
                tableName = sqlTable;

            // The same column is both the filter and the target, so every row where that column
            // equals value gets it set to NULL.
            _pending.Add(new PendingSchemaChange(tableName, columnName, value, columnName));
        }

        public void SyncRelationRows(string tableName, string parentColumn, Guid parentId,
            string memberColumn, IEnumerable<Guid> memberIds, Func<Guid, DictionaryWriter> rowFactory)
        {
            // Because DeleteWhere runs before all inserts in Flush, the rows inserted below are
            // not removed by this delete even though both are queued together. An empty memberIds
            // leaves the parent with no relation rows.
            DeleteRelationRows(tableName, parentColumn, parentId);
            foreach (var memberId in memberIds)
                InsertRelationRow(tableName, rowFactory(memberId));
        }

        /// <summary>
        /// Each statement runs on its own through ExecuteMetaDml. If one throws, the remaining
        /// statements are skipped and the queue is not cleared.
        /// </summary>
        internal void Flush(ISchemaCreatorConnector connector)
        {
            foreach (var op in _pending)
                if (op.Type == OperationType.DeleteWhere)
                    ExecuteDeleteWhere(connector, op);

            foreach (var op in _pending)
            {
                if (op.Type == OperationType.Insert)
                    ExecuteInsert(connector, op);
                else if (op.Type == OperationType.Update)
                    ExecuteUpdate(connector, op);
                else if (op.Type == OperationType.UpdateWhere)
                    ExecuteUpdateWhere(connector, op);
            }

            // Original indexes are recorded because List.Sort is not stable; using them as the
            // tie-breaker keeps equal-priority deletes in queue order.
            var deletes = new List<(PendingSchemaChange Op, int OriginalIndex)>();
            for (var i = 0; i < _pending.Count; i++)
                if (_pending[i].Type == OperationType.Delete)
                    deletes.Add((_pending[i], i));

            deletes.Sort((a, b) =>
            {
                // Example: SchemaDataAttribute (0) against an unlisted table (100000) gives
                // -100000, so the SchemaDataAttribute delete sorts first.
                var priDiff = GetDeletePriority(a.Op.TableName) - GetDeletePriority(b.Op.TableName);
                return priDiff != 0 ? priDiff : a.OriginalIndex - b.OriginalIndex;
            });

            foreach (var (op, _) in deletes)
                ExecuteDelete(connector, op);

            // After a flush that completes, the context starts an empty batch.
            _pending.Clear();
        }

        private static void ExecuteInsert(ISchemaCreatorConnector connector, PendingSchemaChange op)
        {
            var columnNames = new StringBuilder();
            var valueParams = new StringBuilder();
            var parameters = new List<DbParameter>();

            foreach (var col in op.Columns)
            {
                var name = col.Name;
                var dbType = col.DbType;
                var value = col.Value;

                // The separator goes into both lists at once, before every column but the first,
                // so names and parameters stay aligned.
                if (columnNames.Length > 0)
                {
                    columnNames.Append(", ");
                    valueParams.Append(", ");
                }

                columnNames.Append("[" + name + "]");
                valueParams.Append("@" + name);
                parameters.Add(connector.CreateMetaParameter("@" + name, dbType, value));
            }

            var sql = string.Format(
                "INSERT INTO [dbo].[{0}] ({1}) VALUES ({2})",
                op.TableName, columnNames, valueParams);

            // The statement text is logged only when internal query profiling is on; parameter
            // values are not part of the logged string.
            if (DataLayerConfigurationManager.GeneralProfiling.LogInternalQueries)
                Log.Debug("[DirectSqlWriteContext] " + sql);

            connector.ExecuteMetaDml(sql, parameters.ToArray());
        }

        private static void ExecuteUpdate(ISchemaCreatorConnector connector, PendingSchemaChange op)
        {
            var setClause = new StringBuilder();
            var parameters = new List<DbParameter>();

            foreach (var col in op.Columns)
            {
                // ID belongs in the WHERE clause — skip it
                if (string.Equals(col.Name, "ID", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (setClause.Length > 0)
                    setClause.Append(", ");

                setClause.Append("[" + col.Name + "] = @" + col.Name);
                parameters.Add(connector.CreateMetaParameter("@" + col.Name, col.DbType, col.Value));
            }

            // Added after the loop, so the skipped ID column cannot produce a second @ID
            // parameter. It is bound to op.Id, not to the ID column's own value.
            parameters.Add(connector.CreateMetaParameter("@ID", DbType.Guid, op.Id));

            var sql = string.Format(
                "UPDATE [dbo].[{0}] SET {1} WHERE [ID] = @ID",
                op.TableName, setClause);

            if (DataLayerConfigurationManager.GeneralProfiling.LogInternalQueries)
                Log.Debug("[DirectSqlWriteContext] " + sql);

            connector.ExecuteMetaDml(sql, parameters.ToArray());
        }

        private static void ExecuteDelete(ISchemaCreatorConnector connector, PendingSchemaChange op)
        {
            var param = connector.CreateMetaParameter("@ID", DbType.Guid, op.Id);
            var sql = "DELETE FROM [dbo].[" + op.TableName + "] WHERE [ID] = @ID";

            if (DataLayerConfigurationManager.GeneralProfiling.LogInternalQueries)
                Log.Debug("[DirectSqlWriteContext] " + sql);

            connector.ExecuteMetaDml(sql, param);
        }

        private static void ExecuteDeleteWhere(ISchemaCreatorConnector connector, PendingSchemaChange op)
        {
            // The parameter is named after the filter column, and its value is always typed as
            // Guid.
            var param = connector.CreateMetaParameter("@" + op.WhereColumn, DbType.Guid, op.Id);
            var sql = "DELETE FROM [dbo].[" + op.TableName + "] WHERE [" + op.WhereColumn + "] = @" + op.WhereColumn;

            if (DataLayerConfigurationManager.GeneralProfiling.LogInternalQueries)
                Log.Debug("[DirectSqlWriteContext] " + sql);

            connector.ExecuteMetaDml(sql, param);
        }

        private static void ExecuteUpdateWhere(ISchemaCreatorConnector connector, PendingSchemaChange op)
        {
            // The filter value is always a Guid, and the target column is always set to NULL
            // rather than to a supplied value.
            var param = connector.CreateMetaParameter("@" + op.WhereColumn, DbType.Guid, op.Id);
            var sql = "UPDATE [dbo].[" + op.TableName + "] SET [" + op.SetColumn + "] = NULL WHERE [" + op.WhereColumn + "] = @" + op.WhereColumn;

            if (DataLayerConfigurationManager.GeneralProfiling.LogInternalQueries)
                Log.Debug("[DirectSqlWriteContext] " + sql);

            connector.ExecuteMetaDml(sql, param);
        }

        private enum OperationType { Insert, Update, Delete, DeleteWhere, UpdateWhere }

        /// <summary>
        /// Which properties matter depends on Type. Columns is used for Insert and Update and is
        /// null for Delete. WhereColumn serves DeleteWhere and UpdateWhere, and SetColumn only
        /// UpdateWhere. Id holds the row ID or the filter value.
        /// </summary>
        private sealed class PendingSchemaChange
        {
            internal PendingSchemaChange(OperationType type, string tableName, Guid id,
                List<(string Name, DbType DbType, object Value)> columns)
            {
                Type = type; TableName = tableName; Id = id; Columns = columns;
            }

            /// <summary>DeleteWhere: deletes all rows where <paramref name="whereColumn"/> equals <paramref name="value"/>.</summary>
            internal PendingSchemaChange(string tableName, string whereColumn, Guid value)
            {
                Type = OperationType.DeleteWhere; TableName = tableName; WhereColumn = whereColumn; Id = value;
            }

            /// <summary>UpdateWhere: sets <paramref name="setColumn"/> to NULL where <paramref name="whereColumn"/> equals <paramref name="whereValue"/>.</summary>
            internal PendingSchemaChange(string tableName, string whereColumn, Guid whereValue, string setColumn)
            {
                Type = OperationType.UpdateWhere; TableName = tableName; WhereColumn = whereColumn; Id = whereValue; SetColumn = setColumn;
            }

            internal OperationType Type { get; }
            internal string TableName { get; }
            internal Guid Id { get; }
            internal List<(string Name, DbType DbType, object Value)> Columns { get; }
            internal string WhereColumn { get; }
            internal string SetColumn { get; }
        }
    }
}
