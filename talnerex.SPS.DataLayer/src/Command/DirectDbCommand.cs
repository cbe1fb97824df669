using System;
using System.Data;
using System.Data.Common;
using Valnonex.Common;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Command
{
    /// <summary>
    /// UpdateCommand for immediate, single command execution for ADO.NET Commands to be executed directly on the Databasse.
    /// </summary>
    public class DirectDbCommand : UpdateCommand
    {
        private readonly string _sqlStatement;
        private readonly DbCommand _dbCommand;
        private readonly Action<DbCommand> _prepareCommand;
        
        /// <summary>
        /// ensures a dirty transaction
        /// </summary>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlText)
        {
            object result = null;
            TransientRetry.Get()
                .Retry()
                .Execute(SPSTransactionScope.NoActiveTransaction, () => 
                {
                    using (var scope = new SPSTransactionScope())
                    {
                        result = ExecuteScalar(sqlText, SPSTransaction.Current);
                        scope.Complete();
                    }
                });

            return result;
        }

        /// <summary>
        /// executes a SqlCommand with a dirty transaction
        /// </summary>
        /// <param name="commandText"></param>
        public static void ExecuteNonQuery(string commandText)
        {
            using (DbCommand sqlCommand = ConnectionCreator().CreateCommand())
            {
                sqlCommand.CommandText = commandText;
                ExecuteNonQuery(sqlCommand);
            }
        }

        /// <summary>
        /// should be hte prefered method to use ADO.NET directly over the SPS Layer
        /// In the action the dbCommand can be filled with CommandText, parameters etc.
        /// are called from ADO.NET afterwards. The transaction should be supplied when this
        /// functionlaoty is called inside an SPSTransaction.
        /// </summary>
        /// <param name="prepareCommand"></param>
        /// <param name="spsTransaction"></param>
        public static object ExecuteScalar(Action<DbCommand> prepareCommand, SPSTransaction spsTransaction = null)
        {
            // The command is disposed on return, so prepareCommand must not keep a reference to
            // it.
            using (DbCommand dbCommand = ConnectionCreator().CreateCommand())
            {
                prepareCommand.Invoke(dbCommand);
                return spsTransaction == null ? ExecuteScalar(dbCommand) : ExecuteScalar(dbCommand, spsTransaction);
            }
        }

        public static void ExecuteNonQuery(Action<DbCommand> prepareCommand, SPSTransaction spsTransaction = null)
        {
            using (DbCommand dbCommand = ConnectionCreator().CreateCommand())
            {
                prepareCommand.Invoke(dbCommand);
                //wir machen im Command was wir wann wollen
                if (spsTransaction == null)
                {
                    ExecuteNonQuery(dbCommand); //wir nehmen einen dirty Zugriff
                }
                else
                {
                    ExecuteNonQuery(dbCommand, spsTransaction); //wir nutzen die Transaktion
                }
            }
        }

        /// <summary>
        /// Each retry attempt opens a fresh scope. A failed attempt is left incomplete, so its work
        /// is not kept before the next try.
        /// </summary>
        internal static object ExecuteScalar(DbCommand dbCommand)
        {
            object result = null;
            TransientRetry.Get()
                .Retry()
                .Execute(SPSTransactionScope.NoActiveTransaction, () =>
                {
                    using (var scope = new SPSTransactionScope())
                    {
                        result = ExecuteScalar(dbCommand, SPSTransaction.Current);
                        scope.Complete();
                    }
                });

            return result;
        }


        internal static void ExecuteNonQuery(DbCommand dbCommand)
        {
            TransientRetry.Get()
                .Retry()
                .Execute(SPSTransactionScope.NoActiveTransaction, () =>
                {
                    using (var scope = new SPSTransactionScope())
                    {
                        ExecuteNonQuery(dbCommand, SPSTransaction.Current);
                        scope.Complete();
                    }
                });
		}



		/// <summary>
		/// execute native ADO.NET commands in the SPSAF
		/// </summary>
		/// <param name="dbCommand"></param>
		/// <param name="spsTransaction"></param>
		/// <returns></returns>
		internal static void ExecuteNonQuery(DbCommand dbCommand, SPSTransaction spsTransaction)
        {
            // A query builder is used even for non-query SQL so the statement runs on the default
            // connector inside the given transaction.
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            //im Query Builder, es ist ja nur ein Query auch wenn es kein SQL Query ist.
            using (var qcb = new QueryCommandBuilder(schemaManager, spsTransaction))
            {
                qcb.ExecuteNonQuery(schemaManager.DefaultDataConnector, dbCommand);
            }
        }

        internal static object ExecuteScalar(DbCommand dbCommand, SPSTransaction spsTransaction)
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            //im Query Builder, es ist ja nur ein Query auch wenn es nicht vom SPS erzeugt wird.
            using (var qcb = new QueryCommandBuilder(schemaManager, spsTransaction))
            {
                return qcb.ExecuteScalar(schemaManager.DefaultDataConnector, dbCommand);
            }
        }

        /// <summary>
        /// executes pure Sql without any SPS logic using the SPSTransaction supplied.
        /// </summary>
        /// <param name="sqlText"></param>
        /// <param name="spsTransaction"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlText, SPSTransaction spsTransaction)
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            using (var qcb = new QueryCommandBuilder(schemaManager, spsTransaction))
            {
                return qcb.ExecuteScalar(schemaManager.DefaultDataConnector, sqlText);
            }
        }

        /// <summary>
        /// A startRecord of -1 and maxRecords of 0 are the defaults passed through unchanged for
        /// the full result set.
        /// </summary>
        public static void FillDataSet(Action<DbCommand> prepareCommand, DataSet result, SPSTransaction spsTransaction = null, int startRecord = -1,
            int maxRecords = default(int))
        {
            using (DbCommand dbCommand = ConnectionCreator().CreateCommand())
            {
                prepareCommand.Invoke(dbCommand);

                if (spsTransaction == null)
                {
                    FillDataSet(dbCommand, result, startRecord, maxRecords);
                }
                else
                {
                    FillDataSet(dbCommand, result, spsTransaction, startRecord, maxRecords);
                }
            }
        }


        internal static void FillDataSet(DbCommand sqlCommand, DataSet result, int startRecord = -1, int maxRecords = default(int))
        {
            TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>  {
                using (SPSTransactionScope scope = new SPSTransactionScope())
                {
                    FillDataSet(sqlCommand, result, SPSTransaction.Current, startRecord, maxRecords);
                    scope.Complete();
                }
            });
        }

        /// <summary>
        /// Loaded die Daten vom Server in das DataSet( nochmals ) z.b. für die UI um alle Änderungen zu strippen
        /// </summary>
        /// <param name="sqlCommand">Das SqlCommand welches die Daten liefern soll.</param>
        /// <param name="result">DataSet das die Resultate aufnehmen soll.</param>
        internal static void FillDataSet(DbCommand sqlCommand, DataSet result, SPSTransaction spsTransaction, int startRecord = -1, int maxRecords = default(int))
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();

            // GenerateSchema builds the tables and columns from the reader, so an empty DataSet
            // can be passed in.
            DataSetMaterializer materializer = new DataSetMaterializer(result)
                {
                    GenerateSchema = true
                };

            using (StaticCommand command = new StaticCommand(schemaManager, spsTransaction))
            {
                command.FillDataSet(schemaManager.DefaultDataConnector, sqlCommand, materializer, startRecord, maxRecords);
            }
        }


        /// <summary>
        /// use this to get a data reader fro any supplied sqlcommand
        /// </summary>
        /// <param name="prepareCommand"></param>
        /// <param name="spsTransaction"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public static DbDataReader ExecuteReader(Action<DbCommand> prepareCommand, SPSTransaction spsTransaction = null, CommandBehavior behavior = CommandBehavior.Default)
        {
            // The reader is returned after the using block disposes the command; the caller must
            // dispose the reader.
            using (DbCommand dbCommand = ConnectionCreator().CreateCommand())
            {
                prepareCommand.Invoke(dbCommand);
                if (spsTransaction == null)
                {
                    return ExecuteReader(dbCommand, behavior);
                }
                return ExecuteReader(dbCommand, spsTransaction, behavior);
            }
        }


        internal static DbDataReader ExecuteReader(DbCommand dbCommand)
        {
            return ExecuteReader(dbCommand, CommandBehavior.Default);
        }

        /// <summary>
        /// Unlike ExecuteReader(DbCommand, Action&lt;DbDataReader&gt;), the scope here is completed
        /// and disposed before the caller reads the returned reader.
        /// </summary>
        internal static DbDataReader ExecuteReader(DbCommand dbCommand, CommandBehavior behavior)
        {
            using (var scope = new SPSTransactionScope())
            {
                var result = ExecuteReader(dbCommand, SPSTransaction.Current, behavior);
                scope.Complete();
                return result;
            }
        }

        internal static DbDataReader ExecuteReader(DbCommand dbCommand, SPSTransaction spsTransaction)
        {
            return ExecuteReader(dbCommand, spsTransaction, CommandBehavior.Default);
        }

        internal static DbDataReader ExecuteReader(DbCommand dbCommand, SPSTransaction spsTransaction, CommandBehavior behavior)
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            return ExecuteReader(dbCommand, spsTransaction, behavior, schemaManager);
        }

        internal static DbDataReader ExecuteReader(DbCommand dbCommand, SPSTransaction spsTransaction, CommandBehavior behavior, SchemaManager manager)
        {
            using (var staticCommand = new StaticCommand(manager, spsTransaction))
            {
                return staticCommand.ExecuteReader(manager.DefaultDataConnector, dbCommand, behavior);
            }
        }

        /// <summary>
        /// use this to get a data reader for any supplied sql command and also process the reader itsself(e.g declaritive logic)
        /// </summary>
        /// <param name="prepareCommand"></param>
        /// <param name="processReader"></param>
        public static void ExecuteReader(Action<DbCommand> prepareCommand, Action<DbDataReader> processReader)
        {
            // This command is not disposed here, unlike the other prepareCommand overloads.
            DbCommand dbCommand = ConnectionCreator().CreateCommand();
            prepareCommand.Invoke(dbCommand);
            ExecuteReader(dbCommand, processReader);
        }

        internal static void ExecuteReader(DbCommand dbCommand, Action<DbDataReader> processReader)
        {
            // Every row is read inside the scope, so processReader runs while the transaction is
            // still open. An exception there leaves the scope incomplete.
            using (var scope = new SPSTransactionScope())
            {
                using (var reader = ExecuteReader(dbCommand, SPSTransaction.Current))
                {
                    while (reader.Read())
                    {
                        processReader(reader);
                    }
                }
                scope.Complete();
            }
        }

        /// <summary>
        /// direct access to the connection for the AF
        /// </summary>
        /// <returns></returns>
        public static DbConnection ConnectionCreator()
        {
            // Passing null selects the engine's default connection string.
            return SPSDataEngine.Instance().GetConnection(null); //the defaultConnectionString
        }

        /// <summary>
        /// craete ADO.NET conneciton for an explicit connectionstring
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static DbConnection ConnectionCreator(string connectionString)
        {
            return SPSDataEngine.Instance().GetConnection(connectionString);
        }

        internal DirectDbCommand(DbCommand dbCommand)
            : base(SPSDataEngine.Instance().GetSchemaManagerForActualContext())
		{
            _dbCommand = dbCommand ?? throw new ArgumentNullException(nameof(dbCommand));
        }

        /// <summary>
        /// constructor with an action delegate that can be called inside an SPS DataContext 
        /// </summary>
        /// <param name="prepareCommand"></param>
        public DirectDbCommand(Action<DbCommand> prepareCommand)
            : base(SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {
            _prepareCommand = prepareCommand ?? throw new ArgumentNullException(nameof(prepareCommand));
        }

        /// <summary>
        /// constructor signature for native Sql statements withiun the SPS DataContext
        /// </summary>
        /// <param name="sqlStatement"></param>
        public DirectDbCommand(String sqlStatement)
            : base(SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {
            _sqlStatement = sqlStatement ?? throw new ArgumentNullException(nameof(sqlStatement));
        }

        /// <summary>
        /// The constructors set only one source, so exactly one branch runs and commandText comes
        /// from that source for the end log.
        /// </summary>
        internal override void ExecuteInternal()
        {
            DateTime start = DateTime.Now;
            string commandText = null;
            if (!string.IsNullOrEmpty(_sqlStatement))
            {
                commandText = _sqlStatement;
                Profiler.LogDirectDbCommandStart(_sqlStatement);
                this.CommandBuilder.ExecuteNonQuery(SchemaManager.DefaultDataConnector, _sqlStatement);
            }

            if (_dbCommand != null)
            {
                commandText = _dbCommand.CommandText;
                Profiler.LogDirectDbCommandStart(_dbCommand.CommandText);
                this.CommandBuilder.ExecuteNonQuery(SchemaManager.DefaultDataConnector, _dbCommand);
            }

            if (_prepareCommand != null)
            {
                // The command is created and prepared at execution time, so the delegate sees the
                // state of that moment.
                using (DbCommand dbCommand = ConnectionCreator().CreateCommand())
                {
                    _prepareCommand.Invoke(dbCommand);
                    commandText = dbCommand.CommandText;

                    Profiler.LogDirectDbCommandStart(dbCommand.CommandText);
                    this.CommandBuilder.ExecuteNonQuery(SchemaManager.DefaultDataConnector, dbCommand);
                }
            }

            long durationTicks = DateTime.Now.Ticks - start.Ticks;
            Profiler.LogDirectDbCommandEnd(commandText, durationTicks);
        }
    }
}
