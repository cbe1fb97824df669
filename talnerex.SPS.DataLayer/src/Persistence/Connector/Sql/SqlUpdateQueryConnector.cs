/*
 * Executes set-based INSERT SELECT, UPDATE and DELETE statements built from expression commands,
 * and also truncates tables and rebuilds indexes. Each statement is rendered first so that its
 * parameters are collected. The parameter declarations are then prepended and an optional
 * recompile hint is appended before execution.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.SchemaCommand;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class SqlUpdateQueryConnector : SqlConnectorBase, IUpdateQueryConnector
    {
        void IUpdateQueryConnector.InsertWithQuery(InsertExpressionCommand command)
        {
            // SourceAliasTable is a flat array of alias, table, database and schema quadruples,
            // hence the multiple-of-four rule; target and source columns must pair one to one.
            if(
                !(
                    command.TableName != null &&
                    command.TargetColumns != null &&
                    command.SourceColumns != null &&
                    command.SourceAliasTable.Length > 0 &&
                    command.SourceAliasTable.Length%4 == 0 &&
                    command.TargetColumns.Length > 0 &&
                    command.SourceColumns.Length > 0 &&
                    /* Source and target must have the same size. */ 
                    command.TargetColumns.Length == command.SourceColumns.Length
                )//End If
            )//End If
            {
                throw new SQLConnectorException(typeof (SqlUpdateConnector), "InsertWithQueryArguments");
            }

            StringBuilder updateBuilder = new StringBuilder();

            // TOP is emitted only for a positive TopClause; with zero or a negative value, every
            // selected row is inserted.
            if (command.TopClause > 0)
            {
                updateBuilder.AppendFormat("INSERT TOP ({0})", command.TopClause);
            }
            else
            {
        updateBuilder.Append("INSERT");
            }//End If

            updateBuilder.AppendFormat(" INTO [{0}].[{1}].[{2}] (", command.TableDatabase, command.TableDatabaseSchema, command.TableName);

            bool isFirst = true;
            foreach (string targetColumn in command.TargetColumns)
            {
                if (!isFirst)
                    updateBuilder.Append(", ");

                updateBuilder.Append("[");
                updateBuilder.Append(targetColumn);
                updateBuilder.Append("]");

                isFirst = false;
            }//End For Each
            updateBuilder.Append(") SELECT ");

            if (command.SourceDistinct)
                updateBuilder.Append("DISTINCT ");

            JoinDisposerAliasTable joinTable = new JoinDisposerAliasTable();

            // Creates one join collector per alias, named with the -ST suffix that the FROM clause
            // uses, so the expression visitor can attach the joins it needs to the right source
            // table.
            for (int i = 0; i < command.SourceAliasTable.Length; i+=4)
            {

                string tableAliasName = command.SourceAliasTable[i];

                JoinDisposer join = new JoinDisposer(new StringBuilder(), tableAliasName + "-ST", DbContext.Add);
                join.Alias = tableAliasName;

                joinTable.Add(join);
            }//End Loop

            SPSParameterCollection parameters = new SPSParameterCollection();

            VisitorBuilderSqlForBaseExpression visitor = FabricBuilderSql.CreateForBaseExpression(joinTable, parameters, null);
            // Source column SQL goes straight into the statement, while the where condition goes
            // to a separate builder because FROM must appear between them.
            visitor.ColumnSqlBuilder = updateBuilder;

            isFirst = true;
            foreach (var expression in command.SourceColumns)
            {
                if (!isFirst)
        updateBuilder.Append(", ");

                isFirst = false;

                expression.AcceptVisitor(visitor);
            }//End For Each

            StringBuilder conditionBuilder = new StringBuilder();
            visitor.ColumnSqlBuilder = conditionBuilder;

            if (command.WhereExpression != null)
            {
                command.WhereExpression.AcceptVisitor(visitor);    
            }//End If

            // FROM is written only after all expressions were visited, so each table's collected
            // join text is complete when appended.
            updateBuilder.Append(" FROM ");

            isFirst = true;
            // The index advances four times per pass. For example, alias A, table Orders, database
            // Sales and schema dbo produce [Sales].[dbo].[Orders] AS [A-ST], followed by A's
            // joins.
            for (int i = 0; i < command.SourceAliasTable.Length; i++)
            {
                if (!isFirst)
                    updateBuilder.Append(", ");

                isFirst = false;

                var tableAliasName = command.SourceAliasTable[i];
                i++;
                var tableName = command.SourceAliasTable[i];
                i++;
                var tableDatabase = command.SourceAliasTable[i];
                i++;
                var tableSchema = command.SourceAliasTable[i];

                JoinDisposer join = joinTable[tableAliasName];
               
                
                updateBuilder.AppendFormat("[{0}].[{1}].[{2}] AS [{3}-ST] ", tableDatabase, tableSchema, tableName, tableAliasName);
                updateBuilder.Append(join.JoinStringBuilder.ToString());

            }//End Loop

            if (conditionBuilder.Length > 0)
            {
                updateBuilder.Append(" WHERE ");

                updateBuilder.Append(conditionBuilder);
            }

            // Declarations are added to the front last, once columns and condition have added
            // every parameter they use.
            updateBuilder.Insert(0, parameters.GetSqlForParameters());
            ExecuteNonQuery(String.Format("{0}{1}", updateBuilder, (command.ForceRecompile ? " option (recompile)" : "")), parameters);
        }//End Sub

        void IUpdateQueryConnector.UpdateWithQuery(UpdateExpressionCommand command)
        {
            SPSParameterCollection parameters = new SPSParameterCollection();

            StringBuilder builder = new StringBuilder();

            DataCommandSqlBuilder sqlBuilder = new DataCommandSqlBuilder(builder, parameters);
            // Parameters are known only after the text is built, so their declarations are
            // inserted at its start afterwards.
            sqlBuilder.CreateUpdateWithQueryText(command.TableName, command.TableDatabase, command.TableDatabaseSchema, command.Values, command.WhereExpression, command.TopClause);

            /* addparams */
            sqlBuilder.CommandBuilder.Insert(0, parameters.GetSqlForParameters());

            ExecuteNonQuery(String.Format("{0}{1}", sqlBuilder.CommandBuilder, (command.ForceRecompile ? " option (recompile)" : "")), parameters);
        }//End Sub

        void IUpdateQueryConnector.DeleteWithQuery(DeleteExpressionCommand command)
        {
            // A delete without a where expression is refused with an exception.
            if (command.WhereExpression == null)
            {
                throw new SQLConnectorException(typeof(SqlUpdateConnector), "DeleteWithQueryWithoutWhere");
            }//End If

            SPSParameterCollection parameters = new SPSParameterCollection();

            StringBuilder builder = new StringBuilder();

            DataCommandSqlBuilder sqlBuilder = new DataCommandSqlBuilder(builder, parameters);
            // T-0 is handed to the builder as the target alias.
            sqlBuilder.CreateDeleteQueryText(command.TableName, command.TableDatabase, command.TableDatabaseSchema, command.WhereExpression, "T-0", command.TopClause);

            /* addparams */
            sqlBuilder.CommandBuilder.Insert(0, parameters.GetSqlForParameters());

            ExecuteNonQuery(String.Format("{0}{1}", sqlBuilder.CommandBuilder, (command.ForceRecompile ? " option (recompile)" : "")), parameters);
        }//End Sub

        public void Purge(string tableName, string database, string databaseSchema)
        {
            // Schema and table names are bracket-quoted; the database is passed separately to
            // ExecuteNonQuery.
            ExecuteNonQuery("TRUNCATE TABLE [" + QuoteName(databaseSchema) + "].[" + QuoteName(tableName) + "]", database);
        }//End Sub

        public void RebuildIndexes(string tableName, string database, string databaseSchema)
        {
            DbCommand co = _transaction.SqlConnection.CreateCommand();

            // The index, object and schema views all come from the target database.
            co.CommandText = @"select i.name from [" + QuoteName(database) + @"].sys.indexes i inner join [" + QuoteName(database) + @"].sys.objects o on i.object_id=o.object_id
inner join [" + QuoteName(database) + @"].sys.schemas s on o.schema_id=s.schema_id
where o.type='U' and o.name=@tableName and i.name is not null and s.name=@databaseSchema";
            // Table and schema names are bound as parameters, while the database name, which
            // cannot be a parameter in a three-part name, is quoted into the text. Rows with a
            // null index name, which are heaps, are excluded.
            AddParameter(co, "@tableName", tableName);
            AddParameter(co, "@databaseSchema", databaseSchema);
            
            System.Collections.Generic.List<string> indexenames = new System.Collections.Generic.List<string>();
            // All index names are read and the reader disposed before the first rebuild statement
            // is issued.
            using (DbDataReader dr = ExecuteReader(co))
            {
                while (dr.Read())
                {
                    indexenames.Add(dr.GetString(0));
                }
            }//End Using

            foreach (string indexenname in indexenames)
            {
                // Each index is rebuilt by its own statement, so a failure stops at that index
                // after the earlier rebuilds have run.
                this.ExecuteNonQuery("ALTER INDEX [" + QuoteName(indexenname) + "] ON [" + QuoteName(databaseSchema) + "].[" + QuoteName(tableName) + "] REBUILD", database);
            }//End For
        }

        /// <summary>
        /// Doubles closing brackets so a name stays inside its [ ] delimiters; for example, a]b
        /// becomes a]]b, and null stays null.
        /// </summary>
        private static string QuoteName(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        private static void AddParameter(DbCommand command, string name, string value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.String;
            // A null value becomes DBNull, so the query receives SQL NULL.
            parameter.Value = (object)value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }//End Class
}//End Namespace
