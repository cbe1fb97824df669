namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    using System.Data;
    using System.Data.Common;
    using System.Text;
    using System.Linq;

    using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
    using talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation;
    using talnerex.SPS.DataLayer.Profiling;
    using talnerex.SPS.DataLayer.Query;

    /// <summary>
    /// Proxy-Klasse für die ConnectorFamily
    /// Über die Methode GetConnector(meta) wird der zu verwendende Connector instanziiert
    /// 
    /// Zu jeder Methode der Connectorfamily SqlUpdateConnector und SqlSelectConnector existiert hier eine passende
    /// und diese Methoden leiten auch passend weiter.
    /// </summary>
    internal class SqlConnectorBase : IConnectorBase, IConnector
    {

        /// <summary>
        /// transaction
        /// </summary>
        protected SPSTransactionSql _transaction = null;

        /// <summary>
        /// The _is disposed.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Dispose only sets the flag. The attached transaction and its connection are not
            // disposed here, because the transaction owns them.
            if (this._isDisposed == false)
            {
                this._isDisposed = true;
            }
        }

        /// <summary>
        /// The attach transaction.
        /// </summary>
        /// <param name="transaction">
        /// The transaction.
        /// </param>
        public void AttachTransaction(IConnectorTransaction transaction)
        {
            // Any other IConnectorTransaction implementation leaves _transaction null, and the
            // execute methods below would then fail on it.
            this._transaction = transaction as SPSTransactionSql;
        }

        /// <summary>
        /// The execute non query.
        /// </summary>
        /// <param name="sqlCommandText">
        /// The sql command text.
        /// </param>
        /// <param name="spsParameters">
        /// The sps parameters.
        /// </param>
        public void ExecuteNonQuery(string sqlCommandText, SPSParameterCollection spsParameters)
        {
            this.ExecuteNonQuery(sqlCommandText, null, spsParameters);
        }

        /// <summary>
        /// The execute non query.
        /// </summary>
        /// <param name="sqlCommandText">
        /// The sql command text.
        /// </param>
        public void ExecuteNonQuery(string sqlCommandText)
        {
            this.ExecuteNonQuery(sqlCommandText, null, new SPSParameterCollection());
        }

        /// <summary>
        /// The execute non query.
        /// </summary>
        /// <param name="sqlCommandText">
        /// The sql command text.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        public void ExecuteNonQuery(string sqlCommandText, string database)
        {
            this.ExecuteNonQuery(sqlCommandText, database, new SPSParameterCollection());
        }

        /// <summary>
        /// The execute non query.
        /// </summary>
        /// <param name="sqlCommandText">
        /// The sql command text.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <param name="spsParameters">
        /// The sps parameters.
        /// </param>
        public void ExecuteNonQuery(string sqlCommandText, string database, SPSParameterCollection spsParameters)
        {
            // The command is bound to the transaction's current connection, so BeginTransaction
            // must have run before this.
            using (var command = _transaction.SqlConnection.CreateCommand())
            {
                // spsParameters must not be null here; the overloads without parameters pass an
                // empty collection for this reason.
                spsParameters.AddParametersToCommand(command);
                command.CommandText = sqlCommandText;

                this.ExecuteNonQuery(command, database);
            }
        }

        /// <summary>
        /// The execute reader.
        /// </summary>
        /// <param name="dbCommand">
        /// The db command.
        /// </param>
        /// <param name="behavior">
        /// The behavior.
        /// </param>
        /// <returns>
        /// The <see cref="DbDataReader" />.
        /// </returns>
        public DbDataReader ExecuteReader(DbCommand dbCommand, CommandBehavior behavior = CommandBehavior.Default)
        {
            // The command is rebound to this transaction's connection, transaction and timeout,
            // overriding whatever the caller set.
            dbCommand.Connection = _transaction.SqlConnection;
            dbCommand.Transaction = _transaction.SqlTransaction;
            dbCommand.CommandTimeout = _transaction.CommandTimeout;

            return ExternalDataProvider.ExecuteReaderForReadyCommand(dbCommand, behavior);
        }


        /// <summary>
        /// The fill data set.
        /// </summary>
        /// <param name="sqlText">
        /// The sql text.
        /// </param>
        /// <param name="materializer">
        /// The data adapter.
        /// </param>
        /// <param name="spsParameters">
        /// The sps parameters.
        /// </param>
        public void FillDataSet(string sqlText, IMaterializer materializer, SPSParameterCollection spsParameters)
        {
            using (DbCommand selectCommand = _transaction.SqlConnection.CreateCommand())
            {
                selectCommand.CommandText = sqlText;
                selectCommand.CommandType = CommandType.Text;
                this.FillDataSet(selectCommand, materializer, spsParameters);
            }
        }

        /// <summary>
        /// The fill data set.
        /// </summary>
        /// <param name="selectCommand">
        /// The select command.
        /// </param>
        /// <param name="materializer">
        /// The data adapter.
        /// </param>
        /// <param name="spsParameters">
        /// The sps parameters.
        /// </param>
        /// <param name="startRecord">
        /// The start record.
        /// </param>
        /// <param name="maxRecords">
        /// The max records.
        /// </param>
        public void FillDataSet(DbCommand selectCommand, IMaterializer materializer, SPSParameterCollection spsParameters, int startRecord = -1, int maxRecords = 0)
        {
            // Any connection or transaction the caller set is overwritten. A null parameter
            // collection keeps the parameters already on the command.
            selectCommand.Connection = _transaction.SqlConnection;
            selectCommand.Transaction = _transaction.SqlTransaction;
            selectCommand.CommandTimeout = _transaction.CommandTimeout;
            // startRecord -1 and maxRecords 0 are the defaults for "no paging" and are passed on
            // unchanged to the materializer.
            spsParameters?.AddParametersToCommand(selectCommand);
            materializer.Fill(selectCommand, startRecord, maxRecords);
        }

        /// <summary>
        /// The query has result.
        /// </summary>
        /// <param name="tableName">
        /// The table name.
        /// </param>
        /// <param name="tableDatabase">
        /// The table database.
        /// </param>
        /// <param name="tableDatabaseSchema">
        /// The table database schema.
        /// </param>
        /// <param name="whereExpression">
        /// The where expression.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool QueryHasResult(string tableName, string tableDatabase, string tableDatabaseSchema, BaseExpression whereExpression)
        {
            var sqlText = new StringBuilder();
            // EXISTS is wrapped in CASE so the scalar is always a single int, 1 or 0, even when no
            // row matches.
            sqlText.Append("SELECT CASE WHEN EXISTS(SELECT * FROM ");
            var spsParameterCollection = new SPSParameterCollection();
            // "T-0" is the table alias the expression builder uses, and the builder collects the
            // where parameters into spsParameterCollection.
            var builder = new ExpressionStatementBuilder(tableName, tableDatabase, tableDatabaseSchema, "T-0", spsParameterCollection, DbContext.Add);
            StringBuilder wherestmt = builder.BuildStatement(whereExpression);
            // JoinStringBuilder supplies the FROM part, meaning the table plus any joins the
            // expression needed, so it must be built before being appended.
            sqlText.Append(builder.JoinStringBuilder);

            // An empty where expression omits WHERE, so the check becomes "does the table have any
            // row".
            if (wherestmt.Length > 0)
            {
                sqlText.Append(" WHERE \n");
                sqlText.Append(wherestmt);
            }

            sqlText.Append(") THEN 1 ELSE 0 END hasRow");

            IQueryCommand qc = new CommandFabric().GetCommand(this._transaction);

            // The cast to int assumes the CASE result comes back as an int; a different scalar
            // type would throw here.
            var val = (int)qc.ExecuteScalar(sqlText.ToString(), spsParameterCollection.SqlParameters(qc).ToArray());

            return val != 0;
        }


        /// <summary>
        /// The get sql for expression.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        /// <param name="tableAlias">
        /// The table alias.
        /// </param>
        /// <param name="tableName">
        /// The table name.
        /// </param>
        /// <param name="dataBase">
        /// The data base.
        /// </param>
        /// <param name="databaseSchema">
        /// The database schema.
        /// </param>
        /// <param name="sqlDisplayExpression">
        /// The sql display expression.
        /// </param>
        /// <param name="sqlFromclause">
        /// The sql fromclause.
        /// </param>
        public void GetSqlForExpression(BaseExpression expression, string tableAlias, string tableName, string dataBase, string databaseSchema, out string sqlDisplayExpression, out string sqlFromclause)
        {
            var builder = new ExpressionStatementBuilder(tableName, dataBase, databaseSchema, tableAlias, DbContext.Add);
            StringBuilder wherestmt = builder.BuildStatement(expression);
            sqlDisplayExpression = wherestmt.ToString();
            sqlFromclause = builder.JoinStringBuilder.ToString();
        }

        /// <summary>
        /// The execute non query.
        /// </summary>
        /// <param name="dbCommand">
        /// The db command.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        public void ExecuteNonQuery(DbCommand dbCommand, string database)
        {
            // The history context is written before every data-changing command so that audit
            // triggers see the user and transaction.
            this._transaction.SetTransactionContext();

            IQueryCommand qc = new CommandFabric().GetCommand(this._transaction, dbCommand, database);

            Profiler.LogUpdateConnectorExecuteNonQuery(dbCommand.CommandText);

            qc.ExecuteNonQuery(dbCommand.CommandText, null);
        }

        /// <summary>
        /// The execute scalar.
        /// </summary>
        /// <param name="dbCommand">
        /// The db command.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object ExecuteScalar(DbCommand dbCommand, string database)
        {
            // The context is also set here, since a scalar statement may modify data.
            this._transaction.SetTransactionContext();

            IQueryCommand qc = new CommandFabric().GetCommand(this._transaction, dbCommand, database);

            return qc.ExecuteScalar(dbCommand.CommandText, null);
        }

        /// <summary>
        /// The execute scalar.
        /// </summary>
        /// <param name="sqlCommandText">
        /// The sql command text.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object ExecuteScalar(string sqlCommandText)
        {
            return this.ExecuteScalar(sqlCommandText, null, new SPSParameterCollection());
        }

        /// <summary>
        /// The execute scalar.
        /// </summary>
        /// <param name="sqlCommandText">
        /// The sql command text.
        /// </param>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <param name="spsParameters">
        /// The sps parameters.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object ExecuteScalar(string sqlCommandText, string database, SPSParameterCollection spsParameters)
        {
            // This overload does not call SetTransactionContext, unlike the DbCommand overload.
            IQueryCommand qc = new CommandFabric().GetCommand(this._transaction, database);
            DbParameter[] dbParameters = null;
            // Null or empty parameter collections both lead to passing null parameters.
            if (spsParameters != null && spsParameters.Count > 0)
            {
                dbParameters = spsParameters.SqlParameters(qc).ToArray();
            }

            return qc.ExecuteScalar(sqlCommandText, dbParameters);
        }

        /// <summary>
        /// The execute scalar.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        /// <exception cref="SQLConnectorException">
        /// </exception>
        public object ExecuteScalar(ScalarExpressionCommand cmd)
        {
            var sb = new StringBuilder();
            // A missing source expression is rejected before any SQL is built.
            if (cmd.SourceExpression == null)
            {
                throw new SQLConnectorException(typeof(SqlUpdateConnector), "ExecuteScalarSourceColumn");
            }

            sb.Append("SELECT ");

            // The alias "ST" is used consistently for the source expression, the FROM clause and
            // the where clause built from the same builder.
            var builder = new ExpressionStatementBuilder(cmd.TableName, cmd.TableDatabase, cmd.TableDatabaseSchema, "ST", DbContext.Add);
            builder.BuildStatement(cmd.SourceExpression, sb);

            sb.Append(" FROM ");
            // FROM is appended after the SELECT expression is built, because building it may add
            // the joins the expression needs.
            sb.Append(builder.JoinStringBuilder);

            if (cmd.WhereExpression != null)
            {
                sb.Append(" WHERE ");
                builder.BuildStatement(cmd.WhereExpression, sb);
            }

            // option (recompile) is appended after the WHERE clause, as SQL Server requires, so a
            // fresh plan is compiled for the given values.
            return ExecuteScalar(sb + (cmd.ForceRecompile ? " option (recompile)" : string.Empty), null, null);
        }
    }
}
