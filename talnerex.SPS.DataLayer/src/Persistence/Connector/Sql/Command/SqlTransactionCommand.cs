/*
 * Runs queries inside an existing SPS SQL transaction, creating one command from the transaction's
 * connection on first use and reusing it afterwards.
 */
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
    internal class SqlTransactionCommand : DbCommandBase
    {
        private SPSTransactionSql _transaction;

        public void Init(SPSTransactionSql transaction, string databaseName = null)
        {
            _transaction = transaction;
            Init(databaseName);
        }

        public override DbCommand GetDbCommand()
        {
            if (Command is null)
                Command = _transaction.SqlConnection.CreateCommand();

            // Transaction and timeout are set again on every fetch, so the cached command follows
            // the transaction's current values.
            Command.Transaction = _transaction.SqlTransaction;
            Command.CommandTimeout = _transaction.CommandTimeout;

            return Command;
        }
    }
}
