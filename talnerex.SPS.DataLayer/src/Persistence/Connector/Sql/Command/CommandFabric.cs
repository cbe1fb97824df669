/*
 * Factory that picks the IQueryCommand implementation matching the connection source the caller
 * has: an SPS transaction, a transaction plus an existing DbCommand, a DbConnection, or a
 * connection string. Each overload builds a new command object, passes the source and optional
 * database name to its Init, and returns it through the shared interface.
 */
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
    internal class CommandFabric
    {
        public IQueryCommand GetCommand(SPSTransactionSql transactionSql, string databaseName = null)
        {
            var transactionCommand = new SqlTransactionCommand();
            transactionCommand.Init(transactionSql, databaseName);
            return transactionCommand;
        }
        public IQueryCommand GetCommand(SPSTransactionSql transactionSql, DbCommand command, string databaseName = null)
        {
            var dbCommand = new DbCommandCommand();
            dbCommand.Init(transactionSql, command, databaseName);
            return dbCommand;
        }
        public IQueryCommand GetCommand(DbConnection connection, string databaseName = null)
        {
            var sqlConnectionCommand = new SqlConnectionCommand();
            sqlConnectionCommand.Init(connection, databaseName);
            return sqlConnectionCommand;
        }
        public IQueryCommand GetCommand(string connectionString, string databaseName = null)
        {
            var connectionStringCommand = new ConnectionStringCommand();
            connectionStringCommand.Init(connectionString, databaseName);
            return connectionStringCommand;
        }
    }
}
