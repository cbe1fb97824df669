/*
 * Base for database-specific connection objects: a subclass supplies a fresh connection and an
 * OPENROWSET builder, while this class opens connections, checks connectivity and doubles single
 * quotes for SQL literals.
 */
using System;
using System.Data.Common;

namespace talnerex.Empirum.Api.DataAccess
{
    public abstract class DAOConnection
    {
        protected abstract DbConnection GetConnection();

        public abstract string BuildOpenRowsetStatement(string remoteStatement);

        /// <summary>
        /// The caller owns the returned open connection and must dispose it.
        /// </summary>
        public DbConnection OpenConnection()
        {
            DbConnection connection = GetConnection();
            connection.Open();
            return connection;
        }

        public void ValidateConnection()
        {
            using (DbConnection connection = GetConnection())
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Filter symbols by database-dependent rules
        /// </summary>
        /// <param name="val">value to filter</param>
        /// <returns>filtered value</returns>
        protected string CheckInvalidSymbols(string val)
        {
            // Example: O'Brien becomes O''Brien; null or empty input comes back unchanged.
            if (string.IsNullOrEmpty(val))
                return val;
            else
                return val.Replace("'", "''"); //SQL Server: replace ' with ''
        }
    }
}
