/*
 * Connects to SQL Server with SQL login credentials held in fields. The connection string is built
 * once in the constructor, and each GetConnection call wraps it in a new unopened SqlConnection
 * that the base class then opens. The same credentials also feed an OPENROWSET expression for
 * running a statement remotely. A separate connection without a database name lists the databases
 * on the server.
 */
using System;
using System.ServiceModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using talnerex.SPS.Utility;

namespace talnerex.Empirum.Api.DataAccess.MsSql
{
    class DAOConnectionMsSql : DAOConnection
    {
        private string _server;
        private string _database;
        private string _user;
        private string _password;

        /// <summary>
        /// Cached so every connection shares the same settings; the raw fields stay for
        /// BuildOpenRowsetStatement and GetDBList.
        /// </summary>
        private string _connString;

        public DAOConnectionMsSql(String server, String database, String user, String password)
        {
            _server = server;
            _database = database;
            _user = user;
            _password = password;

            // Each value is placed into the connection string by the builder, which quotes it so
            // it stays within its own keyword.
            _connString = new SqlConnectionStringBuilder
            {
                DataSource = _server ?? string.Empty,
                InitialCatalog = _database ?? string.Empty,
                UserID = _user ?? string.Empty,
                Password = _password ?? string.Empty
            }.ConnectionString;
        }

        protected override DbConnection GetConnection()
        {
            return new SqlConnection(_connString);
        }

        public override string BuildOpenRowsetStatement(string remoteStatement)
        {
            // User and password have single quotes doubled because the whole provider string sits
            // inside a quoted SQL literal, e.g. pwd a'b is written as a''b.
            return string.Format("OPENROWSET('SQLNCLI', 'Server={0};database={1};uid={2};pwd={3};', '{4}')", _server, _database, CheckInvalidSymbols(_user), CheckInvalidSymbols(_password), remoteStatement);
        }

        /// <summary>
        /// Get the list of database on the server
        /// </summary>
        /// <returns>list of database name</returns>
        public List<string> GetDBList()
        {
            // No InitialCatalog is set, so this works before a database name is known and connects
            // to the login's default database.
            string connString = new SqlConnectionStringBuilder
            {
                DataSource = _server ?? string.Empty,
                UserID = _user ?? string.Empty,
                Password = _password ?? string.Empty
            }.ConnectionString;
            List<string> databaseNames = new List<string>();

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("SELECT name FROM master..sysdatabases", conn);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        databaseNames.Add(reader.GetString(0));
                    }
                }
            }

            return databaseNames;
        }

    }

}
