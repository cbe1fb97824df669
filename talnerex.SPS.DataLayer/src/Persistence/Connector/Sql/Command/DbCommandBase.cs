/*
 * Runs every command through one path: each Execute method hands its text, parameters and an
 * action to RunActionInDbContext, which calls the subclass hooks in a fixed order of PreAction,
 * GetDbCommand, optional database switch, parameter fill, the action, PostCommand, database
 * restore and PostAction. Subclasses decide where the connection comes from and how long it lives.
 * The two shown subclasses cache their command in Command, so one command object is reused across
 * calls and its parameters must be cleared between them. A database name passed to Init turns on
 * the switch-and-restore step for every later call.
 */
using System;
using System.Data;
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
    /// <summary>
    /// Runs a command, optionally switching the connection to databaseName for the call and
    /// restoring the previous database afterwards.
    /// </summary>
    internal abstract class DbCommandBase : IQueryCommand
    {
        private string _databaseName;
        /// <summary>
        /// Set by subclasses in GetDbCommand; while it holds the command in use,
        /// RunActionInDbContext does not dispose it.
        /// </summary>
        protected DbCommand Command;

        public abstract DbCommand GetDbCommand();
        protected void Init(string databaseName)
        {
            _databaseName = databaseName;
        }

        /// <summary>
        /// Runs only after the action returns normally, so a call that throws leaves its parameters
        /// on the command.
        /// </summary>
        protected virtual void PostCommand(DbCommand command)
        {
            command.Parameters.Clear();
        }
        protected virtual void PreAction()
        {

        }
        protected virtual void PostAction()
        {

        }

        /// <summary>
        /// May create or configure the command, so in ConnectionStringCommand it fails before
        /// PreAction has opened a connection.
        /// </summary>
        public DbParameter CreateParameter()
        {
            return GetDbCommand().CreateParameter();
        }

        public DbParameter CreateParameter(string parameterName, DbType dbType, object value)
        {
            DbParameter dbParameter = CreateParameter();
            dbParameter.ParameterName = parameterName;
            dbParameter.DbType = dbType;
            dbParameter.Value = value;
            return dbParameter;
        }

        /// <summary>
        /// Size is set after the shared overload, so only this overload sets it.
        /// </summary>
        public DbParameter CreateParameter(string parameterName, DbType dbType, int size, object value)
        {
            DbParameter dbParameter = CreateParameter(parameterName, dbType, value);
            dbParameter.Size = size;
            return dbParameter;
        }

        public int ExecuteNonQuery(string commandText, DbParameter[] parameters = null)
        {
            return RunActionInDbContext(commandText, parameters, (DbCommand command) => command.ExecuteNonQuery());
        }

        public int ExecuteNonQueryStoreProcedure(string commandText, DbParameter[] parameters = null)
        {
            return RunActionInDbContext(commandText, parameters, (DbCommand command) =>
            {
                command.CommandType = CommandType.StoredProcedure;
                return command.ExecuteNonQuery();
            });
        }

        public object ExecuteScalar(string commandText, DbParameter[] parameters = null)
        {
            return RunActionInDbContext(commandText, parameters, (DbCommand command) => command.ExecuteScalar());
        }

        /// <summary>
        /// The reader is disposed before PostCommand and PostAction run, and the constant 0 lets
        /// the callback fit the generic Func signature.
        /// </summary>
        public void ExecuteReader(string commandText, Action<DbDataReader> processReader, DbParameter[] parameters = null)
        {
            RunActionInDbContext(commandText, parameters, (DbCommand command) =>
            {
                using (DbDataReader query = command.ExecuteReader())
                {
                    while (query.Read())
                    {
                        processReader(query);
                    }
                    return 0;
                }
            });
        }

        /// <summary>
        /// A null array adds nothing; otherwise parameters are added in array order.
        /// </summary>
        private static void FillParameters(IDbCommand command, DbParameter[] parameters)
        {
            if (parameters == null)
            {
                return;
            }

            foreach (DbParameter parameter in parameters)
            {
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// A command not held in Command is disposed after every call; one cached in Command is
        /// left open for later calls.
        /// </summary>
        private T RunActionInDbContext<T>(string commandText, DbParameter[] parameters, Func<DbCommand, T> action)
        {
            // PreAction must come before GetDbCommand, because ConnectionStringCommand creates its
            // connection in PreAction and GetDbCommand reads it.
            PreAction();
            string originalDatabase = null;
            DbCommand command = GetDbCommand();
            try
            {
                if (HasDbContext)
                {
                    // Captured before any switch so the finally block can return to it.
                    originalDatabase = command.Connection.Database;
                }

                T result;
                try
                {
                    // The database name is compared case-insensitively, so ChangeDatabase is
                    // skipped when the connection is already on it.
                    if (HasDbContext && string.Compare(_databaseName, originalDatabase, StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        command.Connection.ChangeDatabase(_databaseName);
                    }

                    FillParameters(command, parameters);
                    command.CommandText = commandText;
                    result = action(command);
                    PostCommand(command);
                }
                finally
                {
                    // The original database is restored before PostAction, because PostAction may
                    // close the connection.
                    if (HasDbContext && originalDatabase != null)
                    {
                        // This runs whenever a database name is set, even if no switch was made;
                        // for example, with the name "Sales" and the connection already on
                        // "sales", it calls ChangeDatabase("sales").
                        command.Connection.ChangeDatabase(originalDatabase);
                    }
                    // Runs whether or not the action threw, so a connection opened by PreAction is
                    // still released.
                    PostAction();
                }
                return result;
            }
            finally
            {
                // Reference equality, not Equals, decides whether the command is the cached one.
                if (!ReferenceEquals(command, Command))
                {
                    command?.Dispose();
                }
            }
        }

        /// <summary>
        /// A null or empty name means commands run on the connection's current database.
        /// </summary>
        private bool HasDbContext => !string.IsNullOrEmpty(_databaseName);
    }
}
