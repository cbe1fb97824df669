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

        private string _connString;

        public DAOConnectionMsSql(String server, String database, String user, String password)
        {
            _server = server;
            _database = database;
            _user = user;
            _password = password;

            // Each value is placed into the connection string exactly as it was passed to the
            // constructor.
            _connString = string.Format("Server={0};database={1};user id={2};password={3}", _server, _database, _user, _password);
        }

        protected override DbConnection GetConnection()
        {
            return new SqlConnection(_connString);
        }

        public override string BuildOpenRowsetStatement(string remoteStatement)
        {
            // The user and password are quote-doubled because they land inside a single-quoted
            // literal within the OPENROWSET call.
            return string.Format("OPENROWSET('SQLNCLI', 'Server={0};database={1};uid={2};pwd={3};', '{4}')", _server, _database, CheckInvalidSymbols(_user), CheckInvalidSymbols(_password), remoteStatement);
        }

        /// <summary>
        /// Get the list of database on the server
        /// </summary>
        /// <returns>list of database name</returns>
        public List<string> GetDBList()
        {
            // No database is named here, so the login's default database is used; sysdatabases is
            // addressed through master explicitly.
            string connString = string.Format("Server={0};user id={1};password={2}", _server, _user, _password);
            List<string> list = new List<string>();

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("SELECT name FROM master..sysdatabases", conn);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }

            return list;
        }

    }

}
