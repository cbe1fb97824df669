using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Persistence
{
    /// <summary>
    /// Routes bulk commands for a schema class to the connector of the store that holds the class's
    /// first table. Every class-based command addresses only FirstTable, so other tables of the
    /// class are never touched here.
    /// </summary>
    internal class QueryCommandBuilder : CommandBuilder
    {
        public QueryCommandBuilder(SchemaManager manager, SPSTransaction spsTransaction) : base(manager, spsTransaction)
        {
            
        }
        /// <summary>
        /// Copied into each expression command when it is built, so a change affects only later
        /// calls. The raw-SQL, purge and index-rebuild paths do not carry it.
        /// </summary>
        public bool ForceRecompile { get; set; }
        /// <summary>
        /// Executes a non-query command statement using the specified database connector and command.
        /// </summary>
        /// <param name="dataConnector">The connector to use for accessing the database.</param>
        /// <param name="dbCommand">The DbCommand object representing the command to execute.</param>
        public void ExecuteNonQuery(SchemaDataConnector dataConnector, System.Data.Common.DbCommand dbCommand)
        {
            // The null-conditional call means that if no update connector is returned, the command
            // is silently skipped.
            this.GetConnector<IUpdateConnector>(dataConnector, ConnectorType.Update)?.ExecuteNonQuery(dbCommand, null);
        }
        /// <summary>
        /// Executes a non-query command statement using the specified database connector and SQL command text.
        /// </summary>
        /// <param name="dataConnector">The connector to the data store.</param>
        /// <param name="sqlCommandText">The SQL command to execute.</param>
        public void ExecuteNonQuery(SchemaDataConnector dataConnector, string sqlCommandText)
        {
            // As with the DbCommand overload, the command is skipped if no update connector is
            // returned.
            this.GetConnector<IUpdateConnector>(dataConnector, ConnectorType.Update)?.ExecuteNonQuery(sqlCommandText);
        }
        /// <summary>
        /// Executes an SQL command and returns the first column of the first row in the result set.
        /// </summary>
        /// <param name="dataConnector">The SchemaDataConnector instance used for executing the command.</param>
        /// <param name="sqlCommandText">The SQL command text to be executed.</param>
        /// <returns>The value of the first column of the first row in the result set.</returns>
        public object ExecuteScalar(SchemaDataConnector dataConnector, string sqlCommandText)
        {
            // Raw scalar SQL goes through the update connector, not the select one. A missing
            // connector yields null, which callers cannot tell apart from a null scalar result.
            return this.GetConnector<IUpdateConnector>(dataConnector, ConnectorType.Update)?.ExecuteScalar(sqlCommandText);
        }
        /// <summary>
        /// Executes a command and returns the first column of the first row in the result set.
        /// </summary>
        /// <param name="dataConnector">The schema data connector.</param>
        /// <param name="dbCommand">The database command to execute.</param>
        /// <returns>The value of the first column of the first row in the result set.</returns>
        public object ExecuteScalar(SchemaDataConnector dataConnector, System.Data.Common.DbCommand dbCommand)
        {
            // Returns null without executing when no update connector is returned.
            return this.GetConnector<IUpdateConnector>(dataConnector, ConnectorType.Update)?.ExecuteScalar(dbCommand, null);
        }
        /// <summary>
        /// Checks if a class has elements based on the given object class and where expression.
        /// </summary>
        /// <param name="objectClass">The object class to check.</param>
        /// <param name="whereExpression">The base expression used to filter the query.</param>
        /// <returns>True if the class has elements, otherwise false.</returns>
        public bool ClassHasElements(ObjectClass objectClass, BaseExpression whereExpression)
        {
            // Unlike the raw-SQL overloads, there is no null check on the connector here.
            return this.GetConnector<ISelectConnector>(objectClass.FirstTable.StoredIn,
                    ConnectorType.Select)
                .QueryHasResult(objectClass.FirstTable.Name, objectClass.FirstTable.StoredIn.DatabaseName,
                    objectClass.FirstTable.StoredIn.DatabaseSchema, whereExpression);
        }
        /// <summary>
        /// Executes a scalar command and returns the result.
        /// </summary>
        /// <param name="targetClass">The target class object.</param>
        /// <param name="column">The column expression.</param>
        /// <param name="whereExpression">The where expression.</param>
        /// <returns>The result of the scalar command execution.</returns>
        public object ExecuteScalar(ObjectClass targetClass, BaseExpression column, BaseExpression whereExpression)
        {
            // Passes the column as the source expression and the filter as the where expression
            // against the class's first table only.
            return this.GetConnector<ISelectConnector>(targetClass.FirstTable.StoredIn, ConnectorType.Select).ExecuteScalar(
                new ScalarExpressionCommand()
                {
                    TableName = targetClass.FirstTable.Name,
                    TableDatabase = targetClass.FirstTable.StoredIn.DatabaseName,
                    TableDatabaseSchema = targetClass.FirstTable.StoredIn.DatabaseSchema,
                    WhereExpression = whereExpression,
                    SourceExpression = column,
                    ForceRecompile = ForceRecompile
                });
        }

        /// <summary>
        /// Executes a delete command on the specified object class with the provided where expression and top clause.
        /// </summary>
        /// <param name="objectClass">The object class to delete from.</param>
        /// <param name="whereExpression">The where expression for the delete command.</param>
        /// <param name="topClause">The top clause for the delete command.</param>
        public void ExecuteDeleteCommand(ObjectClass objectClass, BaseExpression whereExpression, int topClause = 0)
        {
            // topClause is passed through unchanged; the other bulk methods default it to 0.
            this.GetConnector<IUpdateQueryConnector>(objectClass.FirstTable.StoredIn, ConnectorType.UpdateQuery)
                .DeleteWithQuery(new DeleteExpressionCommand()
                    {
                       
                        TableName = objectClass.FirstTable.Name,
                        TableDatabase = objectClass.FirstTable.StoredIn.DatabaseName,
                        TableDatabaseSchema = objectClass.FirstTable.StoredIn.DatabaseSchema,
                        WhereExpression = whereExpression,
                        TopClause = topClause,
                        ForceRecompile = ForceRecompile
                    }
                );
        }

        #region InsertWithQuery

        /// <summary>
        /// Execute the insert with query.
        /// </summary>
        /// <param name="targetClass">The target class.</param>
        /// <param name="attributes">An array of <see cref="ObjectAttribute"/></param>
        /// <param name="columnTable">The source columns.</param>
        /// <param name="whereExpression">Optional where expression</param>
        /// <param name="sourceClass">The source class</param>
        public void ExecuteInsertWithQuery(ObjectClass targetClass, ObjectAttribute[] attributes,
            BaseExpression[] columnTable, BaseExpression whereExpression, ObjectClass sourceClass = null)
        {
            // Always selects distinct rows with a topClause of 0. The source is aliased as "base",
            // so the where and column expressions must refer to that alias.
            ExecuteInsertWithQuery(targetClass, attributes, true, columnTable, whereExpression, 0,
                new[] {"base", sourceClass.Name});
        }
        
        /// <summary>
        /// Execute the insert with query.
        /// </summary>
        /// <param name="targetClass">The target class.</param>
        /// <param name="attributes">An array of <see cref="ObjectAttribute"/></param>
        /// <param name="columnTable">An array of <see cref="BaseExpression"/></param>
        /// <param name="whereExpression">Optional where expression</param>
        public void ExecuteInsertWithQuery(ObjectClass targetClass, IAttribute[] attributes, bool sourceDistinct,
            BaseExpression[] columnTable, BaseExpression whereExpression, int topClause = 0,
            params string[] sourceAliasClass)
        {
            // Target column names keep the order of attributes, so columnTable must list source
            // expressions in the same order; the connector pairs them by position.
            var columnNames = new string[attributes.Length];
            for (int i = 0; i < attributes.Length; i++)
            {
                columnNames[i] = attributes[i].DbColumnName;
            }

            // sourceAliasClass holds (alias, class name) pairs, and each pair expands to four
            // entries: alias, table name, database name, schema. For example, {"base", "Order"}
            // becomes {"base", <Order table>, <Order database>, <Order schema>}, so the result is
            // twice the input length.
            string[] wherebaseClassAlias = new string[sourceAliasClass.Length * 2];
            int nameClassIndex = 0;
            for (int i = 0; i < sourceAliasClass.Length; i++)
            {
                wherebaseClassAlias[nameClassIndex] = sourceAliasClass[i];
                // Steps i onto the class name of the pair, so together with the loop increment i
                // advances by two per pair. An odd-length sourceAliasClass throws
                // IndexOutOfRangeException here.
                i++;
                nameClassIndex++;
                // The class is looked up in the target class's schema manager.
                var sourceClass = targetClass.SchemaManager.GetClass(sourceAliasClass[i]);

                wherebaseClassAlias[nameClassIndex] = sourceClass.FirstTable.Name;
                nameClassIndex++;
                wherebaseClassAlias[nameClassIndex] = sourceClass.FirstTable.StoredIn.DatabaseName;
                nameClassIndex++;
                wherebaseClassAlias[nameClassIndex] = sourceClass.FirstTable.StoredIn.DatabaseSchema;
                nameClassIndex++;
            }


            this.GetConnector<IUpdateQueryConnector>(targetClass.FirstTable.StoredIn, ConnectorType.UpdateQuery)
                .InsertWithQuery(new InsertExpressionCommand()
                {
                    TableName =
                        targetClass.FirstTable.Name,
                    TableDatabase = targetClass.FirstTable.StoredIn.DatabaseName,
                    TableDatabaseSchema = targetClass.FirstTable.StoredIn.DatabaseSchema,
                    TargetColumns = columnNames,
                    SourceDistinct = sourceDistinct,
                    SourceColumns = columnTable,
                    WhereExpression = whereExpression,
                    TopClause = topClause,
                    SourceAliasTable = wherebaseClassAlias,
                    ForceRecompile = ForceRecompile
                });
        }

        #endregion

        #region PurgeClass

        /// <summary>
        /// Purge the table of the class
        /// </summary>
        /// <param name="targetClass">The target class.</param>
        public void PurgeClass(ObjectClass targetClass)
        {
            this.GetConnector<IUpdateQueryConnector>(targetClass.FirstTable.StoredIn, ConnectorType.UpdateQuery)
                .Purge(targetClass.FirstTable.Name, targetClass.FirstTable.StoredIn.DatabaseName,
                    targetClass.FirstTable.StoredIn.DatabaseSchema);
        }

        #endregion

        #region ReindexClass

        /// <summary>
        /// Rebuild the indexes of the table of the class
        /// </summary>
        /// <param name="targetClass">The target class.</param>
        public void RebuildIndexesClass(ObjectClass targetClass)
        {
            this.GetConnector<IUpdateQueryConnector>(targetClass.FirstTable.StoredIn, ConnectorType.UpdateQuery)
                .RebuildIndexes(targetClass.FirstTable.Name, targetClass.FirstTable.StoredIn.DatabaseName,
                    targetClass.FirstTable.StoredIn.DatabaseSchema);
        }

        #endregion

        #region UpdateWithQuery

        /// <summary>
        /// Execute the update.
        /// </summary>
        /// <param name="targetClass">The target class.</param>
        /// <param name="attributes">The target attribute array.</param>
        /// <param name="columnTable">The column array</param>
        /// <param name="whereExpression">The where expression</param>
        /// <param name="topClause">Optional top clause.</param>
        public void ExecuteUpdateWithQuery(ObjectClass targetClass, IAttribute[] attributes,
            List<BaseExpression> columnTable, BaseExpression whereExpression, int topClause = 0)
        {
            string primKeyName = null;

            // The first attribute flagged as clustered or non-clustered primary key wins. If none
            // is flagged, PrimaryKey is sent as null.
            foreach (var attrib in targetClass.AttributeTable)
            {
                if (attrib.PrimaryKey == AttributePrimaryKey.PrimaryKey ||
                    attrib.PrimaryKey == AttributePrimaryKey.PrimaryKeyNotClustered)
                {
                    // Uses the stored schema attribute's name, not DbColumnName as used for the
                    // SET columns.
                    primKeyName = attrib.StoredInSchemaDataAttribute.Name;
                    break;
                }
            }

            var updateValues = new List<(string, BaseExpression)>();
            // Pairs each attribute with the columnTable entry at the same index. Fewer expressions
            // than attributes throws ArgumentOutOfRangeException, and extra expressions are
            // ignored. AddRange enumerates the lazy Select immediately, so later changes to
            // columnTable do not affect the command.
            updateValues.AddRange(attributes.Select((t, i) => (t.DbColumnName, columnTable[i])));

            this.GetConnector<IUpdateQueryConnector>(targetClass.FirstTable.StoredIn, ConnectorType.UpdateQuery)
                .UpdateWithQuery(new UpdateExpressionCommand()
                {
                    
                    TableName = targetClass.FirstTable.Name,
                    TableDatabase = targetClass.FirstTable.StoredIn.DatabaseName,
                    TableDatabaseSchema = targetClass.FirstTable.StoredIn.DatabaseSchema,
                    PrimaryKey = primKeyName,
                    Values = updateValues,
                    WhereExpression = whereExpression,
                    TopClause = topClause,
                    ForceRecompile = ForceRecompile
                });
        }

        #endregion
    }
}
