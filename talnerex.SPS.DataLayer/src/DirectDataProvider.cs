/*
 * Runs raw SQL text against the engine's database: it reads a result into a DataTable, executes
 * non-queries on the engine's connection or on a caller's connection and transaction, bulk-copies
 * a DataTable into a dbo table, and runs a list of actions inside one transaction. Methods that
 * take a connection leave its lifetime to the caller. GetData and the two-parameter ExecuteQuery
 * pass their command to DirectDbCommand. ExecuteInTransaction opens its own connection, and on
 * failure it rolls back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Valnonex.Common;
using Valnonex.Contracts.Common.Data;
using Valnonex.DataLayer.Common.SqlServer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.SPS.DataLayer
{
    public class DirectDataProvider : IDirectDataProvider
    {
        private static readonly ILog _log = LogFactory.GetLog(typeof(DirectDataProvider));
        public DataTable GetData(string query)
        {
            _log.Debug($"GetData called. Query: {query}");
            var testData = new DataSet();
            using (var command = SPSDataEngine.Instance().GetConnection().CreateCommand())
            {
                command.CommandText = query;
                DirectDbCommand.FillDataSet(command, testData);
            }
            // Only the first table of the filled DataSet is returned.
            return testData.Tables[0];
        }

        public void ExecuteQuery(string query, int timeout = 30)
        {
            _log.Debug($"ExecuteQuery with 2 params called. Query: {query}");
            using (var command = SPSDataEngine.Instance().GetConnection().CreateCommand())
            {
                command.CommandText = query;
                command.CommandTimeout = timeout;
                DirectDbCommand.ExecuteNonQuery(command);
            }
        }

        public int ExecuteQuery(string query, DbConnection conn, int timeout = 30)
        {
            _log.Debug($"ExecuteQuery with 3 params called. Query: {query}");
            using (var command = conn.CreateCommand())
            {
                command.CommandText = query;
                command.CommandTimeout = timeout;
                return command.ExecuteNonQuery();
            }
        }

        public int ExecuteQuery(string query, DbConnection conn, DbTransaction tran, int timeout = 30)
        {
            _log.Debug($"ExecuteQuery with 4 params called. Query: {query}");
            using (var command = conn.CreateCommand())
            {
                command.CommandText = query;
                command.Transaction = tran;
                command.CommandTimeout = timeout;
                return command.ExecuteNonQuery();
            }
        }

        public void BulkCopy(DataTable sourceTable, DbConnection conn = null, DbTransaction tran = null, string destinationTableName = null)
        {
            _log.Debug($"BulkCopy called. {nameof(sourceTable)}: {sourceTable}, {nameof(conn)} is null: {conn == null}");

            // The DataTable's own name wins, and destinationTableName is used only when TableName
            // is null or empty. For example, TableName "" with destination "Items" gives "Items".
            // If both are empty, the method throws below.
            var sourceTableName = string.IsNullOrEmpty(sourceTable.TableName) ? destinationTableName : sourceTable.TableName;
            if (string.IsNullOrEmpty(sourceTableName))
            {
                throw new ArgumentException("Source table name cannot be empty. Set sourceTable.TableName or destinationTableName.");
            }

            // Remembers whether this method created the connection, so the finally block closes
            // and disposes only a connection it owns and never one passed in by the caller.
            var connIsNull = conn == null;
            try
            {
                if (connIsNull)
                {
                    conn = SPSDataEngine.Instance().M42ConnectionFabric.CreateConnection();
                    conn.Open();
                }

                new BulkCopy().Run(conn, "dbo", sourceTableName, sourceTable, tran);
            }
            finally
            {
                if (connIsNull && conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        public void ExecuteInTransaction(List<Action<DbConnection, DbTransaction>> actions)
        {
            using (var conn = SPSDataEngine.Instance().GetConnection())
            {
                conn.Open();
                ExecuteInTransaction(actions, conn);
            }
        }

        private static void ExecuteInTransaction(List<Action<DbConnection, DbTransaction>> actions, DbConnection conn)
        {
            var tran = conn.BeginTransaction();
            try
            {
                // Actions run in list order on the same connection and transaction. The commit
                // happens only when every action returns without throwing, so one failure discards
                // all earlier work.
                actions.ForEach(action => action(conn, tran));
                tran.Commit();
            }
            catch (Exception e)
            {
                _log.Error($"Transaction failed. Type: {e.GetType()}, Message: {e.Message}");
                // RollbackTransaction logs and swallows rollback errors, so the original
                // exception, not a rollback one, reaches the caller through the rethrow.
                RollbackTransaction(tran);
                throw;
            }
        }

        private static void RollbackTransaction(DbTransaction tran)
        {
            try
            {
                tran.Rollback();
            }
            catch (Exception e)
            {
                _log.Warning($"Transaction rollback failed. Type: {e.GetType()}, Message: {e.Message}");
            }
        }
    }
}
