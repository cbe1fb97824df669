/*
 * Produces CREATE and DROP scripts for a table's index through SQL Server Management Objects, and
 * lists the nonclustered indexes on a table that include a given column. It works either on a
 * caller's SqlConnection and SqlTransaction or on its own connection string. Connect must be
 * called before GetCreationScript or GetDropScript, because GetServerObject throws while the
 * ServerConnection is null or closed. IndexesContainingColumn does not need Connect; without an
 * external connection it opens and closes its own SqlConnection for each call. Disconnect and
 * Dispose leave a caller-owned connection open.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace Valnonex.DataLayer.Common.SqlServer
{
    public class IndexScripter : IDisposable
    {
        /// <summary>
        /// Set only by the connection-string constructor; stays null when an external connection is
        /// used.
        /// </summary>
        readonly string _connectionString;

        /// <summary>
        /// Database name used to find the database in the SMO Databases collection, taken from
        /// InitialCatalog or from the external connection's Database.
        /// </summary>
        readonly string _database;
        readonly SqlConnection _externalConnection;
        readonly bool _isDisposed;
        readonly SqlTransaction _transaction;
        /// <summary>
        /// Null until Connect runs; every SMO script call goes through it.
        /// </summary>
        ServerConnection _connection;


        public IndexScripter(DbConnection externalConnection, DbTransaction transaction)
        {
            
            // Both arguments must be SqlClient types; a null argument also fails the pattern match
            // and throws.
            if(externalConnection is not SqlConnection sqlConnection || transaction is not SqlTransaction sqlTransaction)
                throw new ArgumentException("Properties externalConnection and transaction must be of type SqlConnection and SqlTransaction to use IndexScripter!");

            this._externalConnection = sqlConnection;
            this._transaction = sqlTransaction;
            this._database = sqlConnection.Database;
        }

        public IndexScripter(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            _database = builder.InitialCatalog;
            _connectionString = connectionString;
            _isDisposed = false;
        }


        public void Connect()
        {
            if (_externalConnection != null)
            {
                // Wraps the caller's connection so SMO calls run on the same session as the
                // caller.
                _connection = new ServerConnection(_externalConnection);
                _connection.Connect();
            }
            else
            {
                _connection = new ServerConnection {ConnectionString = _connectionString};
                _connection.Connect();
            }
        }

        public void Disconnect()
        {
            // The caller owns the external connection, so it is never disconnected here.
            if (_externalConnection is not null)
            {
                return;
            }
            if (_connection != null && _connection.IsOpen)
            {
                _connection.Disconnect();
            }
        }

        Server GetServerObject()
        {
            if (_connection == null || !_connection.IsOpen)
            {
                throw new Exception("You must call Connect() before using the class");
            }

            return new Server(_connection);
        }


        /// <summary>
        /// The query keeps only user tables (type 'U'), nonclustered indexes (type 2) and the dbo
        /// schema (schema_id 1), returning one row per index/column pair that matches both
        /// parameters.
        /// </summary>
        public List<string> IndexesContainingColumn(string tableName, string columnName)
        {
            SqlConnection cmdConn = null;
            try
            {
                // The external connection is used with its transaction; on the own-connection path
                // _transaction is null.
                if (_externalConnection != null)
                {
                    cmdConn = _externalConnection;
                }
                else
                {
                    cmdConn = new SqlConnection(_connectionString);
                    cmdConn.Open();
                }

                List<string> indexes = new List<string>();
                SqlCommand cmd = new SqlCommand {
                    Connection = cmdConn, 
                    Transaction = _transaction, 
                    CommandText = @"select so.name tableName, ind.name index_name, sc.name as index_columns
	from sys.objects so
	join 
	sys.index_columns AS sic on sic.object_id=so.object_id
		JOIN sys.indexes as ind on sic.object_id=ind.object_id and ind.index_id=sic.index_id
		JOIN sys.columns AS sc
			ON sic.column_id = sc.column_id 
				AND sc.object_id = sic.object_id
				where
so.type='U' and ind.[type]=2 and so.schema_id=1
AND so.name=@tableName AND sc.name = @column_name
",
                    CommandType = System.Data.CommandType.Text
                };
                cmd.Parameters.AddWithValue("@tableName", tableName);
                cmd.Parameters.AddWithValue("@column_name", columnName);
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var indexColumns = (string)r["index_columns"];
                    var indexName = (string)r["index_name"];
                    // Keeps the row only if the returned column name contains columnName, ignoring
                    // case.
                    if (indexColumns.IndexOf(columnName, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        indexes.Add(indexName);
                    }
                }
                r.Close();
                cmd.Parameters.Clear();
                
                return indexes;
               
            }
            finally
            {
                // Only a connection opened by this method is closed; an external one stays open.
                if (_externalConnection is null)
                {
                    cmdConn?.Close();
                    cmdConn?.Dispose();
                }
            }

        }

        public string GetCreationScript(string tableName, string indexName)
        {
            var options = new ScriptingOptions {
                Indexes = true, 
            };
            return GetScript(tableName, indexName, options);
        }

        public string GetDropScript(string tableName, string indexName)
        {
            var options = new ScriptingOptions {
                Indexes = true, 
                ScriptDrops = true
            };
            return GetScript(tableName, indexName, options);
        }

        /// <summary>
        /// Looks up the database, table and index by name in SMO and returns the first string of
        /// the generated script.
        /// </summary>
        string GetScript(string tableName, string indexName, ScriptingOptions option)
        {
            var srv = GetServerObject();
            var database = srv.Databases[_database];
            var table = database.Tables[tableName];
            var index = table.Indexes[indexName];
            return index.Script(option)[0];
        }


        public void Dispose()
        {
            if (!_isDisposed)
            {
                Disconnect();
            }
        }
    }
}
