/*
 * Runs queries on a connection supplied by the caller, reusing one cached command created from it.
 */
using System.Data;
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
    internal class SqlConnectionCommand : DbCommandBase
    {
        private DbConnection _connection;

        public void Init(DbConnection connection, string databaseName = null)
        {
            _connection = connection;
            Init(databaseName);
        }

        protected override void PreAction()
        {
            // Only a Closed connection is opened. A connection in any other state, such as Open,
            // is used as it is and is not reopened.
            if (_connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
        }

        public override DbCommand GetDbCommand()
        {
            return Command ??= _connection.CreateCommand();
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
