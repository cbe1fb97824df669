/*
 * Runs queries on a connection it owns, built from a connection string. Init validates the string,
 * PreAction opens a fresh connection from the data engine, GetDbCommand binds the cached command
 * to it, and PostAction closes and disposes it.
 */
using Valnonex.Common.Db;
using System;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
    internal class ConnectionStringCommand : DbCommandBase
    {
        private ConnectionString _connectionString;
        private DbConnection _connection;

        public void Init(string connectionString, string databaseName = null)
        {
            _connectionString = new ConnectionString(connectionString);
            string error;
            // A failed validation becomes an ArgumentException carrying the validator's message,
            // before any connection is requested.
            if (!_connectionString.Validate(out error))
            {
                throw new ArgumentException("Invalid connection string: " + error + ".");
            }
            base.Init(databaseName);
        }

        public override DbCommand GetDbCommand()
        {
            // The command is created once from the first connection and then cached. PreAction
            // opens a new connection on each run, so the command's Connection is reassigned every
            // time.
            var command = Command ??= _connection.CreateCommand();
            command.Connection = _connection;
            return command;
        }

        protected override void PreAction()
        {
            _connection = SPSDataEngine.Instance().GetConnection(_connectionString.Value);

            _connection.Open();
        }

        protected override void PostAction()
        {
            if (_connection.State == ConnectionState.Open)
            {
                _connection.Close();
            }
            _connection.Dispose();
        }
        /// <summary>
        /// Clears the parameters so the cached command can be reused.
        /// </summary>
        protected override void PostCommand(DbCommand command)
        {
            command.Parameters.Clear();
        }
    }
}
