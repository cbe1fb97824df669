/*
 * A raw database access contract. It runs a query into a DataTable, executes statements with a
 * timeout defaulting to 30, bulk-copies a table, or runs a list of actions that each receive a
 * connection and a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Valnonex.Contracts.Common.Data
{
    public interface IDirectDataProvider
    {
        DataTable GetData(string query);

        void ExecuteQuery(string query, int timeout = 30);

        int ExecuteQuery(string query, DbConnection conn, int timeout = 30);

        int ExecuteQuery(string query, DbConnection conn, DbTransaction tran, int timeout = 30);

        void BulkCopy(
            DataTable sourceTable,
            DbConnection connection = null,
            DbTransaction tran = null,
            string destinationTableName = null);

        void ExecuteInTransaction(List<Action<DbConnection, DbTransaction>> actions);
    }
}
