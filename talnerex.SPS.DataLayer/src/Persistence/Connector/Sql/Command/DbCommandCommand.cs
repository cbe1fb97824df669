/*
 * Runs a caller-supplied DbCommand inside an existing SPS SQL transaction. Each fetch reattaches
 * the transaction's connection, transaction and timeout to that command.
 */
using System.Data.Common;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command
{
    internal class DbCommandCommand : DbCommandBase
    {
        private SPSTransactionSql _transaction;

        public void Init(SPSTransactionSql transaction, DbCommand command, string databaseName = null)
        {
            Command = command;
            _transaction = transaction;
            Init(databaseName);
        }

        public override DbCommand GetDbCommand()
        {
            DbCommand command = Command;
            command.Connection = _transaction.SqlConnection;
            command.Transaction = _transaction.SqlTransaction;
            command.CommandTimeout = _transaction.CommandTimeout;

            return command;
        }
        /// <summary>
        /// Empty override, so the caller-supplied command keeps its parameters after execution.
        /// </summary>
        protected override void PostCommand(DbCommand command)
        {
        }
    }
}
