/*
 * Moves every object of one type that matches an ASQL filter out of the live tables into the
 * [Archive] schema, and can afterwards delete archived rows that match a second filter. The IDs of
 * matching objects are first written into the work table [Archive].ArchiveIds. LoopIds then
 * repeatedly takes a batch of up to TransactionSize IDs from that table, and ProcessData loads
 * each object and passes it to ArchiveData or CleanupArchivedData. Rows are inserted through
 * InsertStatement objects that are built once per archive table and keyed by table name. The field
 * _currentMoveId is shared by these methods: it holds the ID being processed and is reset to
 * Guid.Empty after each success, which lets LoopIds detect the object that failed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Valnonex.Common;

using Valnonex.DataLayer.Common;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Archive
{
    /// <summary>
    /// Build one instance per object type and call Execute. Because LoopIds reads TransactionSize
    /// on every batch, setting it before Execute changes the batch size.
    /// </summary>
    public class ArchivingService
    {
        private static readonly ILog _log = LogFactory.GetLog("ArchivingService");
        private readonly Guid _ciId;
        private readonly string _testAsql;
        private readonly talnerex.SPS.DataLayer.Schema.Internal.ObjectType _ciType;
        /// <summary>
        /// Holds Guid.Empty between objects. If it is non-empty once a batch ends, the object it
        /// names threw an exception.
        /// </summary>
        private Guid _currentMoveId;
        private readonly string _testAsqlCleanup;
        private readonly bool _cleanup;
        /// <summary>
        /// Filled by PrepareInsertStatements and null until then, so only the archiving pass can
        /// call StoreInArchiveSchema.
        /// </summary>
        private Dictionary<string, InsertStatement> _statements;

        /// <summary>
        /// Throws for an unknown type ID or for a type without an archive schema. testAsql and
        /// testAsqlCleanup become the Where clauses that FillCiIdTable uses to pick objects.
        /// </summary>
        public ArchivingService(Guid ciId, string testAsql, bool cleanup, string testAsqlCleanup)
        {
            if (!SPSDataEngineSchemaReader.TypeExists(ciId))
            {
                throw new Exception("ciId is no valid type Id");
            }
            _ciType = SPSDataEngineSchemaReader.ObjectTypes[ciId];
            if (!_ciType.HasArchiveSchema)
            {
                throw new Exception("ciId type has no archiving Schema");
            }
            _ciId = ciId;
            _testAsql = testAsql;
            TransactionSize = DataLayerConfigurationManager.ArchivingConfiguration.TransactionBatchSize;
            _cleanup = cleanup;
            _testAsqlCleanup = testAsqlCleanup;
        }

        public int TransactionSize { get; set; }

        /// <summary>
        /// Archiving must run first: it creates ArchiveIds and empties it batch by batch, and the
        /// cleanup pass reuses the table without recreating it.
        /// </summary>
        public void Execute()
        {
            ExecuteArchiving();
            ExecuteArchivingCleanup();
        }

        private void ExecuteArchiving()
        {
            // The table is truncated here, so IDs left from an earlier run are never processed
            // again.
            CreateCiIdTable();
            FillCiIdTable(false);
            // The statements must exist before the loop starts, because ArchiveData stores rows
            // through them.
            PrepareInsertStatements();

            LoopIds(ProcessData, ArchiveData);
        }

        private void ExecuteArchivingCleanup()
        {
            // Cleanup runs only when it was requested and a cleanup filter was given.
            if (!_cleanup || String.IsNullOrEmpty(_testAsqlCleanup))
            {
                return;
            }
            // Both the ID query and the object loads of this pass run with the schema context set
            // to ArchiveContext.Archive.
            using (new SchemaContextScope(ArchiveContext.Archive))
            {
                FillCiIdTable(true);
                LoopIds(ProcessData, CleanupArchivedData);
            }
        }

        /// <summary>
        /// Repeats until a batch reads no IDs. For example, with TransactionSize 500 and 1200 IDs,
        /// the batches hold 500, 500 and 200 IDs, and a fourth, empty batch ends the loop. Each
        /// batch runs in its own transaction scope with history disabled.
        /// </summary>
        private void LoopIds(Action<List<Guid>, Action<ObjectRequest>> action, Action<ObjectRequest> objectProcessAction)
        {
            bool readValue;
            do
            {
                readValue = false;
                var transactionScope = new SPSTransactionScope {DisableHistory = true};
                using (var scope = transactionScope)
                {
                    _currentMoveId = Guid.Empty;
                    var ids = new List<Guid>();
                    var cmd = SPSDataEngine.Instance().GetConnection().CreateCommand();
                    // DELETE TOP with OUTPUT removes rows and returns their IDs in one statement,
                    // so each ID is handed out at most once.
                    cmd.CommandText = $"DELETE TOP ({TransactionSize}) [Archive].ArchiveIds OUTPUT deleted.ID\r\n";
                    using (var reader = DirectDbCommand.ExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetGuid(0));
                            readValue = true;
                        }
                    }

                    try
                    {
                        action(ids, objectProcessAction);
                        // Complete is reached only if every object in the batch was processed
                        // without an exception.
                        scope.Complete();
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and not rethrown, so the loop goes on with the
                        // next batch.
                        _log.Error($"Object '{_currentMoveId}' of {_ciType.Name} type can not be archived because of: {e.Message}.");
                    }
                }

                // An empty value means the batch succeeded. Here continue jumps to the while
                // check, so the loop still stops after an empty batch.
                if (_currentMoveId == Guid.Empty)
                {
                    continue;
                }
                var currentIDdeleteCmd = SPSDataEngine.Instance().GetConnection().CreateCommand();
                // The failing ID is deleted outside the scope, which keeps it out of later
                // batches. This stops the loop from picking the same object again.
                currentIDdeleteCmd.CommandText = $"DELETE [Archive].ArchiveIds Where ID = '{_currentMoveId}'";
                DirectDbCommand.ExecuteNonQuery(currentIDdeleteCmd);
            } while (readValue);
        }

        /// <summary>
        /// Opens a nested transaction scope for the batch. It loads each object with all fragments
        /// and all cultures, without security checks, and hands it to the given action.
        /// </summary>
        private void ProcessData(List<Guid> ids, Action<ObjectRequest> action)
        {
            // The last iteration of LoopIds always passes an empty list, and it ends here.
            if (ids.Count == 0)
            {
                return;
            }
            using (var sqlScope = new SPSTransactionScope())
            {
                foreach (var ci in ids)
                {
                    _currentMoveId = ci;
                    var objectRequest = new ObjectRequest(_ciId, _currentMoveId, FragmentSelectOption.All) { GetAllCultures = true, IsSecured = IsSecured.Unsecured };
                    objectRequest.Load();
                    objectRequest.SpsObject.IsSecured = IsSecured.Unsecured;
                    action(objectRequest);
                    // This reset marks the object as done. LoopIds relies on it to tell success
                    // from failure.
                    _currentMoveId = Guid.Empty;
                }
                sqlScope.Complete();
            }
        }

        /// <summary>
        /// The object's rows are copied into the archive before Delete and Update run. This way the
        /// live object is removed only after its data has been stored.
        /// </summary>
        private void ArchiveData(ObjectRequest objectRequest)
        {
            StoreInArchiveSchema(objectRequest.SpsObject.ObjectDataSet);

            // GetRelationData reads _currentMoveId, which ProcessData set to this object's ID.
            var relationData = GetRelationData(_currentMoveId);
            StoreInArchiveSchema(relationData);

            objectRequest.SpsObject.Delete();
            objectRequest.SpsObject.Update();
        }



        /// <summary>
        /// Relation rows are deleted first, because their subquery finds them through this object's
        /// rows in the member class tables, and CleanupArchivedDataSet deletes those rows next.
        /// </summary>
        private void CleanupArchivedData(ObjectRequest objectRequest)
        {
            var relationTables = GetArchivedRelationTables(_currentMoveId);
            CleanupArchivedDataRelations(relationTables);

            CleanupArchivedDataSet(objectRequest.SpsObject.ObjectDataSet);
        }

        private void CleanupArchivedDataRelations(List<ArchiveRelatedTables> tables)
        {
            foreach (
                var time in
                tables.Select(current => "DELETE FROM " + current.RelatedTableName + " WHERE [Inner] IN (SELECT ID FROM " + current.TableName + " WHERE [Expression-ObjectId] = @ID)"))
            {
                DirectDbCommand.ExecuteNonQuery(
                    delegate (DbCommand sqlCommand)
                    {
                        sqlCommand.CommandText = time;
                        sqlCommand.AddParameter("@ID", _currentMoveId);
                    });
            }
        }

        /// <summary>
        /// Deletes from the archive table with the same name as each loaded DataTable, one
        /// statement per row, matched by the row's ID.
        /// </summary>
        private void CleanupArchivedDataSet(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                var statement = "DELETE FROM [Archive].[" + table.TableName + "] WHERE ID = @ID";
                foreach (DataRow row in table.Rows)
                {
                    DirectDbCommand.ExecuteNonQuery(
                        delegate (DbCommand sqlCommand)
                        {
                            sqlCommand.CommandText = statement;
                            sqlCommand.AddParameter("@ID", row["ID"]);
                        });
                }
            }
        }

        /// <summary>
        /// Reading, storing and cleaning up relations all use this single filter, so they work on
        /// the same set of relation attributes.
        /// </summary>
        private void ForEachRelevantRelationAttribute(Action<ObjectClass, ObjectAttribute> action)
        {
            foreach (var memberClass in _ciType.RelatedClasses)
            {
                foreach (var ddAttribute in memberClass.AttributeTable)
                {
                    if (!ArchivingSchemaConst.IsRelationRelevantAttribute(ddAttribute))
                    {
                        continue;
                    }
                    action(memberClass, ddAttribute);
                }
            }
        }

        /// <summary>
        /// Builds one report request per relevant relation attribute and loads them all together.
        /// The returned DataSet holds the pairs of row ID and referenced ID for this object.
        /// </summary>
        private DataSet GetRelationData(Guid ciObjectId)
        {

            var fragmentRequests = new FragmentRequestList();
            // A single parameter instance is added to every request.
            var parameter = new AsqlParameter("@Id", Query.AttributeType.GuidType, ciObjectId);
            ForEachRelevantRelationAttribute((memberClass, ddAttribute) =>
            {
                // The columns are named Inner and Outer to match the two parameters of the
                // relation insert statement. Rows whose reference is null are left out, and
                // SelectTableName gives the result table the name under which that statement is
                // stored.
                var fragmentRequest = new FragmentRequestReport(memberClass.ID,
                    $"ID as Inner, {ddAttribute.Name + ".ID"} as Outer")
                {
                    Where = "[Expression-ObjectId]=@Id AND " + ddAttribute.Name + ".ID IS NOT NULL",
                    SelectTableName = ArchivingSchemaConst.RelationTableName(ddAttribute),
                    IsSecured = IsSecured.Unsecured
                };
                fragmentRequest.AsqlParameters.Add(parameter);
                fragmentRequests.Add(fragmentRequest);
            });
            fragmentRequests.Load();

            return fragmentRequests.ListDataSet;
        }

        /// <summary>
        /// Returns the bracketed archive names of each member class table and its relation table,
        /// in the same attribute order as GetRelationData.
        /// </summary>
        private List<ArchiveRelatedTables> GetArchivedRelationTables(Guid ciObjectId)
        {
            var tables = new List<ArchiveRelatedTables>();

            ForEachRelevantRelationAttribute((memberClass, ddAttribute) =>
            {
                tables.Add(
                    new ArchiveRelatedTables
                    {
                        TableName = "[Archive].[" + memberClass.Name + "]",
                        RelatedTableName = "[Archive].[" + ArchivingSchemaConst.RelationTableName(ddAttribute) + "]"
                    });
            });
            return tables;
        }

        /// <summary>
        /// The statement is found by DataTable name, and the Dictionary indexer throws
        /// KeyNotFoundException for a table with no prepared statement.
        /// </summary>
        private void StoreInArchiveSchema(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                var statement = _statements[table.TableName];
                // Columns are bound once per table. After that, each row only copies its values
                // into the bound parameters.
                statement.BindToColumns(table.Columns);
                foreach (DataRow row in table.Rows)
                {
                    statement.BindToRow(row);
                    DirectDbCommand.ExecuteNonQuery(statement.SqlCommand);
                }
            }
        }

        /// <summary>
        /// Builds one insert per member class, one per language class and one per relevant relation
        /// attribute, then one for the type's schema class. Dictionary.Add throws ArgumentException
        /// if two of them share a table name.
        /// </summary>
        private void PrepareInsertStatements()
        {
            _statements = new Dictionary<string, InsertStatement>();
            foreach (var memberClass in _ciType.RelatedClasses)
            {
                AddInsertStatementForClass(memberClass);
                if (memberClass.LanguageClassID != Guid.Empty)
                {
                    var languageClass = SPSDataEngineSchemaReader.ObjectClasses[memberClass.LanguageClassID];
                    AddInsertStatementForClass(languageClass);
                }

                foreach (var ddAttribute in memberClass.AttributeTable)
                {
                    if (!ArchivingSchemaConst.IsRelationRelevantAttribute(ddAttribute))
                    {
                        continue;
                    }
                    AddInsertStatementForRelationAttribute(ddAttribute);
                }
            }
            // A schema class of type SimpleCustomTypeClass gets no statement.
            if (_ciType.SchemaObjectClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
            {
                AddInsertStatementForClass(_ciType.SchemaObjectClass);
            }
        }

        private void AddInsertStatementForRelationAttribute(ObjectAttribute relationAttribute)
        {
            var statement = new InsertStatement { ClassName = ArchivingSchemaConst.RelationTableName(relationAttribute) };
            // A size of 0 leaves the parameter without a length.
            statement.AddParameter("Inner", AttributeType.GuidType, 0);

            statement.AddParameter("Outer", AttributeType.GuidType, 0);
            statement.GenerateSql();
            _statements.Add(statement.ClassName, statement);
        }

        /// <summary>
        /// Takes only non-virtual columns that are writable, named AutoNumber-Base or starting with
        /// "Security-". Timestamp columns are always left out.
        /// </summary>
        private void AddInsertStatementForClass(ObjectClass memberClass)
        {
            var statement = new InsertStatement { ClassName = memberClass.Name };
            foreach (var ddAttribute in memberClass.AttributeTable.Filter(a => !a.IsVirtual &&
                (a.ReadOnly == AttributeReadOnly.AllowWrite || a.Name == "AutoNumber-Base" || a.Name.StartsWith("Security-")) &&
                a.IsTimeStamp != AttributeTimeStamp.TimeStamp))
            {
                statement.AddParameter(ddAttribute.Name, ddAttribute.AttributeValueType, ddAttribute.AttributeLength);
            }
            statement.GenerateSql();
            _statements.Add(statement.ClassName, statement);
        }

        /// <summary>
        /// Writes the IDs of the matching objects into ArchiveIds with one INSERT ... SELECT. The
        /// cleanup flag chooses which filter is used.
        /// </summary>
        private void FillCiIdTable(bool cleanup)
        {
            var fragmentRequest = new FragmentRequestReport(_ciType.SchemaObjectClass.ID, "ID")
            {
                Where = cleanup ? _testAsqlCleanup : _testAsql,
                IsSecured = IsSecured.Unsecured
            };
            // Disable is passed because ExecuteNonQuery below runs the text without any parameter
            // collection.
            var sql = fragmentRequest.GetRequestSql(CreateSqlQueryParameters.Disable);
            // ID is the primary key of ArchiveIds, so a query that returned the same ID twice
            // would make this insert fail.
            DirectDbCommand.ExecuteNonQuery("INSERT INTO [Archive].ArchiveIds (ID) " + sql.FragmentRequestText);
        }

        /// <summary>
        /// Creates [Archive].[ArchiveIds] only if it is missing, and empties it on every call.
        /// </summary>
        private void CreateCiIdTable()
        {
            DirectDbCommand.ExecuteNonQuery(@"if (not exists(select * from sys.tables t inner join sys.schemas s on t.schema_id=s.schema_id
	where s.name = 'Archive' and t.name = 'ArchiveIds'))
BEGIN
	CREATE TABLE [Archive].[ArchiveIds](
		[ID] [uniqueidentifier] NOT NULL,
	 CONSTRAINT [PK_ArchiveIds] PRIMARY KEY CLUSTERED 
	(
		[ID] ASC
	)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	) ON [PRIMARY]
END

TRUNCATE TABLE [Archive].[ArchiveIds]");
        }
    }

    /// <summary>
    /// Used in this order: AddParameter for each column, then GenerateSql once. After that,
    /// BindToColumns is called once per DataTable and BindToRow once per row, reusing one
    /// DbCommand.
    /// </summary>
    internal class InsertStatement
    {
        /// <summary>
        /// Maps each column name to its parameter name, schema type and optional length. Keys and
        /// Values enumerate in matching order, which keeps the column list and the VALUES list
        /// aligned.
        /// </summary>
        private readonly Dictionary<string, (string, AttributeType, int?)> _parameters = new Dictionary<string, (string, AttributeType, int?)>();
        public DbCommand SqlCommand { get; internal set; }
        public string ClassName { get; set; }

        /// <summary>
        /// Indexed by DataTable column ordinal, not by the statement's own column order.
        /// </summary>
        private List<DbParameter> _boundParameters;
        private readonly Dictionary<string, DbParameter> _dbParameters = new Dictionary<string, DbParameter>();

        public void AddParameter(string columnName, AttributeType schemaType, int size)
        {
            var parameterName = "@Para" + _parameters.Count;
            _parameters.Add(columnName, size == 0 ? new ValueTuple<string, AttributeType, int?>(parameterName, schemaType, null) : new ValueTuple<string, AttributeType, int?>(parameterName, schemaType, size));
        }

        /// <summary>
        /// Calling this a second time throws, because _dbParameters.Add meets keys that are already
        /// there.
        /// </summary>
        internal void GenerateSql()
        {
            // For example, columns ID and Name in class X give INSERT INTO [Archive].[X] ([ID],
            // [Name]) VALUES (@Para0, @Para1).
            var sqlString = $"INSERT INTO [Archive].[{ClassName}] ({"[" +  string.Join("], [", _parameters.Keys) + "]"}) VALUES ({string.Join(", ", _parameters.Values.Select(p => p.Item1))})";
            SqlCommand = SPSDataEngine.Instance().GetConnection().CreateCommand();
            SqlCommand.CommandText = sqlString;
            SqlCommand.Parameters.AddRange(_parameters.Select(kvp =>
            {
                var value = kvp.Value;
                var dbParameter = SqlCommand.CreateParameter();
                dbParameter.ParameterName = value.Item1;
                var column_length = 0;
                if (value.Item3.HasValue)
                {
                    column_length = value.Item3.Value;
                }
                // A null length is passed as 0. GetDbTypeForSPSType can change the length through
                // ref, and Size takes the adjusted value.
                dbParameter.DbType = SqlConnectorCreator.GetDbTypeForSPSType(value.Item2, ref column_length);
                dbParameter.Size = column_length;
                _dbParameters.Add(kvp.Key, dbParameter);
                return dbParameter;
            }).ToArray());
        }

        internal void BindToColumns(DataColumnCollection dataColumnCollection)
        {
            _boundParameters = new List<DbParameter>(dataColumnCollection.Count);
            foreach (DataColumn column in dataColumnCollection)
            {
                if (_parameters.ContainsKey(column.ColumnName))
                {
                    // Columns are enumerated in ordinal order, so inserting at Ordinal has the
                    // same effect as appending.
                    _boundParameters.Insert(column.Ordinal, _dbParameters[column.ColumnName]);
                }
                else
                {
                    // A column with no matching statement parameter gets a spare parameter that is
                    // not added to the command. Its value is set but never sent.
                    _boundParameters.Insert(column.Ordinal, SqlCommand.CreateParameter());
                }
            }
        }

        /// <summary>
        /// Requires BindToColumns to have been called for a table with the same column layout,
        /// because values are assigned by position.
        /// </summary>
        public void BindToRow(DataRow row)
        {
            var values = row.ItemArray;
            for (var i = 0; i < values.Length; i++)
            {
                _boundParameters[i].Value = values[i];
            }
        }
    }
}
