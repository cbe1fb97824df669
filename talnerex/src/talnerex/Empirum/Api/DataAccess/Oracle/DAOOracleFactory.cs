/*
 * Supplies the Oracle-specific parts of the data access layer: the job and misc data objects,
 * lookup and creation of the named subscriber row in EmpExtSubscribers, and a lookup of an ID
 * stored as text in a given table. Each query opens its own connection through OpenConnection and
 * disposes it when the method returns. Table and column names are checked against
 * IdentifierPattern before being placed into the SQL text, while values go in as bound parameters.
 */
using System;
using System.Data.OracleClient;
using System.Text.RegularExpressions;

namespace talnerex.Empirum.Api.DataAccess.Oracle
{
    /// <summary>Factory implementation for <see cref="OracleConnection"/>.</summary>
    internal class DAOOracleFactory : DAOFactory
    {
        /// <summary>
        /// Accepts an unquoted name or a schema-qualified one with a single dot; for example
        /// "APP.JOBS" matches, but "JOBS;DROP" and "A.B.C" do not.
        /// </summary>
        private static readonly Regex IdentifierPattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)?$");

        public DAOOracleFactory(string subscriberName, DAOConnection connection) : base(subscriberName, connection)
        {
        }

        #region Factore

        protected override DAOJob CreateJob()
        {
            return new DAOJobOracle();
        }

        protected override DAOMisc CreateMisc()
        {
            return new DAOMiscOracle();
        }

        #endregion


        protected override bool FindSubscriber(out int subscriberID)
        {
            // Stays -1 whenever false is returned.
            subscriberID = -1;
            using (OracleConnection dbCon = (OracleConnection)OpenConnection())
            {
                OracleCommand cmd = new OracleCommand(@"SELECT ID FROM EmpExtSubscribers WHERE Name = :subscriber", dbCon);
                cmd.Parameters.AddWithValue(":subscriber", SubscriberName);
                var results = cmd.ExecuteScalar();
                if (results == DBNull.Value
                    || results == null)
                {
                    return false;
                }

                // The Oracle client returns NUMBER as Decimal, so it is unboxed first; a value
                // outside the Int32 range throws OverflowException.
                subscriberID = (int)(Decimal)results;
                return true;
            }
        }

        protected override void CreateSubscriber()
        {
            using (OracleConnection dbCon = (OracleConnection)OpenConnection())
            {
                OracleCommand cmd = new OracleCommand(@"INSERT INTO EmpExtSubscribers (Name,ExpirationDate)
VALUES (:subscriber, :validUntil)", dbCon);
                cmd.Parameters.AddWithValue(":validUntil", DateTime.Now);
                cmd.Parameters.AddWithValue(":subscriber", SubscriberName);
                cmd.ExecuteNonQuery();
            }
        }

        #region adaptors

        public string QueryIDByString(string idAsString, string tableName, string idColumnName)
        {
            // Throws if the text is null or not a recognised GUID format.
            var guid = new Guid(idAsString);
            return QueryIDByGuid(guid, tableName, idColumnName);
        }

        public string QueryIDByGuid(Guid idAsGuid, string tableName, string idColumnName)
        {
            EnsureIdentifier(tableName, nameof(tableName));
            EnsureIdentifier(idColumnName, nameof(idColumnName));
            using (OracleConnection dbCon = (OracleConnection)OpenConnection())
            {
                // Names cannot be bound as parameters, so they are interpolated only after
                // validation. Comparing UPPER of the column with four upper-cased formats finds
                // the GUID whether it was stored with or without hyphens, braces or parentheses.
                OracleCommand cmd = new OracleCommand(
                    $@"SELECT {idColumnName} FROM {tableName} WHERE UPPER({idColumnName}) IN (:idN, :idD, :idB, :idP)",
                    dbCon);
                cmd.Parameters.AddWithValue(":idN", idAsGuid.ToString("N").ToUpper());
                cmd.Parameters.AddWithValue(":idD", idAsGuid.ToString("D").ToUpper());
                cmd.Parameters.AddWithValue(":idB", idAsGuid.ToString("B").ToUpper());
                cmd.Parameters.AddWithValue(":idP", idAsGuid.ToString("P").ToUpper());
                var res = cmd.ExecuteScalar();
                // Null when no row matches.
                return res?.ToString();
            }
        }

        private static void EnsureIdentifier(string identifier, string parameterName)
        {
            // A null name fails the check too, so callers get ArgumentException instead of a
            // malformed statement.
            if (identifier == null || !IdentifierPattern.IsMatch(identifier))
            {
                throw new ArgumentException("Invalid SQL identifier.", parameterName);
            }
        }
        #endregion
    }
}
