/*
 * Stores, reads and removes jobs in the SQL Server EmpTaskQueue table, with every read and delete
 * filtered by the factory's subscriber ID. InsertJob writes the queue row and its EmpTaskParam
 * rows in one transaction and returns the new identity value. QueryJobResult expects exactly one
 * matching row and hands it to the base FillJobResult, which calls FillJobResultSpecific here and
 * then turns Running into Successful.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Valnonex.Resources;
using talnerex.Empirum.Api.DataAccess;
using talnerex.SPS.Utility;

namespace talnerex.Empirum.Api.DataAccess.MsSql
{
    class DAOJobMsSq : DAOJob
    {
        public override JobResult QueryJobResult(int jobId)
        {
            // Connections come from the factory already open and are disposed at the end of each
            // method.
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT ID, Status, ErrorText FROM [dbo].[EmpTaskQueue] WHERE ID = @ID AND ID_EmpExtSubscribers = @Subscriber", conn);
                cmd.Parameters.AddWithValue("@ID", jobId);
                cmd.Parameters.AddWithValue("@Subscriber", Factory.SubscriberID);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new EmpirumInvalidDataException(_res.GetTypeString("Exception.WrongIDJob", jobId));

                    JobResult ret = new JobResult();
                    FillJobResult(ret, reader);

                    // The row has already been copied, but a second matching row still makes the
                    // result ambiguous, so it throws.
                    if (reader.Read())//there is another data -> error occurred
                        throw new EmpirumInvalidDataException(_res.GetTypeString("Exception.WrongMultyJobs", jobId));

                    return ret;
                }
            }
        }

        public override int InsertJob(int actionType, int actionCode, int target, Dictionary<JobParameter, string> parameters)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                // Queue row and parameter rows share one transaction; if any insert throws, the
                // transaction is disposed uncommitted and none of the rows remain.
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    SqlCommand cmd = new SqlCommand("INSERT INTO [EmpTaskQueue] ([ID_EmpExtSubscribers] ,[Name] ,[ActionType], [ActionCode], [TargetObjectType], [Status]) VALUES (@Subscriber,'talnerex Empirum API', @ActionType, @ActionCode, @Target, 1); SELECT @@IDENTITY JobID", conn, transaction);

                    cmd.Parameters.AddWithValue("@Subscriber", Factory.SubscriberID);
                    cmd.Parameters.AddWithValue("@ActionType", actionType);
                    cmd.Parameters.AddWithValue("@ActionCode", actionCode);
                    cmd.Parameters.AddWithValue("@Target", target);

                    // SELECT @@IDENTITY yields a numeric value that arrives as decimal, so it is
                    // unboxed as decimal before narrowing to int.
                    int id = (int)(decimal)cmd.ExecuteScalar();

                    foreach (JobParameter parameter in parameters.Keys)
                    {
                        SqlCommand paramCmd = new SqlCommand(@"INSERT INTO EmpTaskParam (ID_EmpTaskQueue, Name, Value) VALUES (@JobId, @name, @value)", conn, transaction);
                        paramCmd.Parameters.AddWithValue("@JobId", id);
                        // The enum name, not its number, is stored as the parameter name.
                        paramCmd.Parameters.AddWithValue("@Name", parameter.ToString());
                        paramCmd.Parameters.AddWithValue("@Value", parameters[parameter]);
                        paramCmd.ExecuteNonQuery();
                    }

                    transaction.Commit();

                    return id;
                }
            }
        }

        public override void DeleteJob(int jobId)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                // Rows affected are not checked, so an unknown ID or another subscriber's job is a
                // silent no-op.
                SqlCommand cmd = new SqlCommand("DELETE FROM [EmpTaskQueue] WHERE ID_EmpExtSubscribers = @Subscriber AND ID = @JobID", conn);
                cmd.Parameters.AddWithValue("@Subscriber", Factory.SubscriberID);
                cmd.Parameters.AddWithValue("@JobID", jobId);
                cmd.ExecuteNonQuery();
            }
        }

        protected override void FillJobResultSpecific(JobResult result, DbDataReader reader)
        {
            result.JobID = ConvertHelper.ParseInt(reader["ID"]);
            // Status is read as an integer and cast to JobStatus, with JobStatus.Failed passed as
            // the fallback.
            result.Status = (JobStatus)ConvertHelper.ParseInt(reader["Status"], (int)JobStatus.Failed);
            result.ErrorText = ConvertHelper.ParseString(reader["ErrorText"]);
        }

        #region Resources

        private static readonly ResHelper _res = GRM.GetHelper(typeof(DAOJob));

        #endregion

    }
}
