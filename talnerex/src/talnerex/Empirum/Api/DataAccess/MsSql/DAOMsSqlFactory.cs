/*
 * Implements the factory for SQL Server, returning SQL-specific job and misc DAOs and resolving
 * the subscriber by name in the EmpExtSubscribers table. Each lookup or insert opens its own
 * connection through the base class and disposes it when done.
 */
using System;
using System.Data.SqlClient;

namespace talnerex.Empirum.Api.DataAccess.MsSql
{
    /// <summary>
    /// the factory to begin DAO database connections
    /// </summary>
    internal class DAOMsSqlFactory
        : DAOFactory
    {
        
        public DAOMsSqlFactory(string subscriberName, DAOConnection connection)
            : base(subscriberName, connection)
        {}

        protected override DAOJob CreateJob()
        {
            return new DAOJobMsSq();
        }

        protected override DAOMisc CreateMisc()
        {
            return new DAOMiscMsSql();
        }

        protected override bool FindSubscriber(out int subscriberID)
        {
            // set an invalid value for the signature
            subscriberID = -1;
            // The cast requires the shared DAOConnection to yield a SqlConnection; the using block
            // closes it after the single query.
            using (var conn = (SqlConnection)OpenConnection())
            {
                var command = new SqlCommand("SELECT ID FROM EmpExtSubscribers WHERE Name = @subscriber", conn);
                command.Parameters.AddWithValue("@subscriber", SubscriberName);

                // ExecuteScalar gives the first column of the first row: null when no name
                // matches, DBNull when that ID is NULL, and both count as not found.
                var result = command.ExecuteScalar();

                // if null is returned the subscriber record does not exit
                if (result == DBNull.Value || result == null)
                {
                    return false;
                }

                // Found the subscriber, let's set the id
                subscriberID = (int) result;
                return true;
            }
        }

        protected override void CreateSubscriber()
        {
            using (var conn = (SqlConnection)OpenConnection())
            {
                var command = new SqlCommand("INSERT INTO EmpExtSubscribers (Name, ExpirationDate) \r\nVALUES (@subscriber, @validUntil)", conn);
                // The new record gets the current local time as its ExpirationDate.
                command.Parameters.AddWithValue("@validUntil", DateTime.Now);
                command.Parameters.AddWithValue("@subscriber", SubscriberName);

                command.ExecuteNonQuery();
            }
        }
    }
}
