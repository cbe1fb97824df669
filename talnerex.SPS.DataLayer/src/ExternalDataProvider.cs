using System;
using System.Data;
using System.Data.Common;
using Valnonex.DataLayer.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer
{
    public static class ExternalDataProvider
    {
        public static int ExecuteNonQuery(string query, string connectionString = null, int timeout = 30, string databaseName = null)
        {
            // The connection is opened, and its database switched if a name is given, before the
            // command is created. It is disposed when the call returns.
            using (var conn = NewConnection(connectionString, true, databaseName))
            using (var command = conn.CreateCommand())
            {
                command.CommandText = query;
                command.CommandTimeout = timeout;
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string query, string connectionString, int timeout = 30, string databaseName = null)
        {
            using (var conn = NewConnection(connectionString, true, databaseName))
            using (var command = conn.CreateCommand())
            {
                command.CommandText = query;
                command.CommandTimeout = timeout;
                return command.ExecuteScalar();
            }
        }
        
        /// <summary>
        /// With forceToOpen false the action gets an unopened connection. A null action still opens
        /// the connection and then disposes it.
        /// </summary>
        public static void RunWithinConnection(Action<DbConnection> action, string connectionString=null, string databaseName = null, bool forceToOpen = true)
        {
            using (var conn = NewConnection(connectionString, forceToOpen, databaseName))
            {
                action?.Invoke(conn);
            }
        }

        /// <summary>
        /// Runs a provided command.
        /// Prerequisites: a command object has an active connection which is owned by the engine.
        /// </summary>
        /// <param name="command">Prepared command</param>
        /// <param name="behavior">Command behavior for the reader result</param>
        /// <returns>Opened reader</returns>
        public static DbDataReader ExecuteReaderForReadyCommand(DbCommand command, CommandBehavior behavior = CommandBehavior.Default)
        {
            // Only a missing connection is checked here. An unopened connection fails inside
            // ExecuteReader. The caller owns both the reader and the connection.
            if (command.Connection == null)
            {
                throw new InvalidOperationException("Command connection is missing.");
            }

            return command.ExecuteReader(behavior);
        }
        
        /// <summary>
        /// Runs a provided command.
        /// Prerequisites: a command object has an open connection which is owned by the engine.
        /// </summary>
        /// <param name="command">Prepared command</param>
        /// <returns>Db Result</returns>
        public static int ExecuteNonQueryForReadyCommand(DbCommand command)
        {
            // This also rejects a connection that exists but is not open.
            if (command.Connection?.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("Command connection is missing or closed.");
            }

            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a provided command.
        /// Prerequisites: a command object has an active connection which is owned by the engine.
        /// </summary>
        /// <param name="command">Prepared command</param>
        /// <returns>Db Result</returns>
        public static object ExecuteScalarForReadyCommand(DbCommand command)
        {
            if (command.Connection == null)
            {
                throw new InvalidOperationException("Command connection is missing.");
            }

            return command.ExecuteScalar();
        }

        /// <summary>
        /// Gets a new DB adapter
        /// </summary>
        public static DbDataAdapter GetAdapter()
        {
            // Creates a new fabric on every call, and the adapter it returns belongs to the
            // caller.
            return new M42ConnectionFabric().GetDataAdapter();
        }
        
        /// <summary>
        /// Factory for a new connection 
        /// </summary>
        /// <param name="connectionString">Connection string for the new connection. May Be null, in this case connection string created from M42 Settings</param>
        /// <param name="forceToOpen">Opens the connection if true</param>
        /// <param name="changeToDatabase">Database to change to after the connection is created</param>
        public static DbConnection NewConnection(string connectionString, bool forceToOpen = true, string changeToDatabase = null)
        {
            // A null connectionString lets the engine build one from settings. The caller owns and
            // must dispose the returned connection.
            var connection = SPSDataEngine.Instance().GetConnection(connectionString);
            if (forceToOpen)
            {
                connection.Open();
            }

            // ChangeDatabase needs an open connection. With forceToOpen false and a database name,
            // this call fails.
            if (!string.IsNullOrEmpty(changeToDatabase))
            {
                connection.ChangeDatabase(changeToDatabase);
            }

            return connection;
        }
    }
}
