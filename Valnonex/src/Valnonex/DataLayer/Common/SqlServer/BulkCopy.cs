/*
 * Streams rows into a SQL Server table through SqlBulkCopy, taking them from either a DataTable or
 * an IDataReader. Every overload builds the destination as a bracket-quoted schema.table name,
 * doubling any ] so that a table named a]b becomes [a]]b]. It then adds column mappings and writes
 * all rows in one WriteToServer call. The connection-based overloads accept only a SqlConnection
 * and can join a caller's transaction, while the connection-string overload opens its own
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Linq;

namespace Valnonex.DataLayer.Common.SqlServer {
  public class BulkCopy {
    public void Run (DbConnection connection, string dbSchema, string tableName, DataTable sourceTable,
        DbTransaction tran = null, IEnumerable<(string from, string to)> columnMapping = null, int timeout = 300) {
      if (!(connection is SqlConnection sqlConnection))
        throw new Exception ("BulkCopy only supports SqlConnection!");

      // A null transaction casts to null, so the copy then runs outside any caller transaction.
      using (var bulkCopy = new SqlBulkCopy (sqlConnection, SqlBulkCopyOptions.Default, (SqlTransaction)tran)
      ) {
        bulkCopy.BulkCopyTimeout = timeout;
        bulkCopy.DestinationTableName = "[" + dbSchema?.Replace ("]", "]]") + "].[" + tableName?.Replace ("]", "]]") + "]";
        // Without mappings, SqlBulkCopy matches source and destination columns by ordinal
        // position.
        if (columnMapping != null)
          foreach ((string from, string to) in columnMapping) {
            bulkCopy.ColumnMappings.Add (from, to);
          }
        bulkCopy.WriteToServer (sourceTable);
      }
    }
    public void Run (string connectionString, string dbSchema, string tableName, IEnumerable<string> columnNames,
        IDataReader xmlDataReader) {
      // KeepIdentity writes the source's identity values instead of letting the server generate
      // new ones, and the timeout here is fixed at 3600 seconds.
      using (var bulkCopy = new SqlBulkCopy (connectionString, SqlBulkCopyOptions.KeepIdentity)) {
        bulkCopy.BulkCopyTimeout = 3600;
        bulkCopy.DestinationTableName = "[" + dbSchema?.Replace ("]", "]]") + "].[" + tableName?.Replace ("]", "]]") + "]";
        foreach (string columnName in columnNames) {
          // Destination names are bracket-quoted, so a source column named Order maps to [Order].
          bulkCopy.ColumnMappings.Add (columnName, "[" + columnName + "]");
        }
        bulkCopy.WriteToServer (xmlDataReader);
      }
    }
    public void Run (DbConnection connection, string dbSchema, string tableName, IEnumerable<(string dataTable, string databaseTable)> columnNames,
        IDataReader xmlDataReader, DbTransaction tran = null, int timeout = 3600, Action<string> rowCopiedForTable = null) {
      if (!(connection is SqlConnection sqlConnection))
        throw new Exception ("BulkCopy only supports SqlConnection!");

      using (var bulkCopy = new SqlBulkCopy (sqlConnection, SqlBulkCopyOptions.KeepIdentity, (SqlTransaction)tran)) {
        bulkCopy.BulkCopyTimeout = timeout;
        bulkCopy.DestinationTableName = "[" + dbSchema?.Replace ("]", "]]") + "].[" + tableName?.Replace ("]", "]]") + "]";
        foreach ((string dataTable,string  dbTable) in columnNames) {
          bulkCopy.ColumnMappings.Add (dataTable, "[" + dbTable + "]");
        }
        if (rowCopiedForTable != null) {
          // A NotifyAfter of 1 raises SqlRowsCopied after every row, so the callback runs once per
          // copied row and receives the quoted destination table name.
          bulkCopy.NotifyAfter = 1;
          bulkCopy.SqlRowsCopied += new SqlRowsCopiedEventHandler (
              delegate (object sender, SqlRowsCopiedEventArgs e) {
                rowCopiedForTable (((SqlBulkCopy)sender).DestinationTableName);
              }
          );
        }
        bulkCopy.WriteToServer (xmlDataReader);
      }
    }
  }
}
