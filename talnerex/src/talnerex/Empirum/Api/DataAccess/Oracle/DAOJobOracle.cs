/*
 * Oracle counterpart of the SQL Server job store, working on the same EmpTaskQueue and
 * EmpTaskParam tables with colon-prefixed parameters. InsertJob first rewrites the caller's
 * parameter dictionary through FixParameterReferences, which needs the factory to be a
 * DAOOracleFactory. It then reserves an ID from the EMPTASKQUEUE_ID sequence, inserts the queue
 * row with that ID and writes the parameter rows, all in one transaction. Reads and deletes are
 * filtered by the factory's subscriber ID, and results go through the base FillJobResult.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Data.OracleClient;
using Valnonex.Resources;
using talnerex.Empirum.Api.DataAccess;
using talnerex.SPS.Utility;

namespace talnerex.Empirum.Api.DataAccess.Oracle
{
    class DAOJobOracle : DAOJob
    {
        public override JobResult QueryJobResult(int jobId)
        {
            using (OracleConnection conn = (OracleConnection)Factory.OpenConnection())
            {
                OracleCommand cmd = new OracleCommand("SELECT ID, Status, ErrorText FROM EmpTaskQueue WHERE ID = :ID AND ID_EmpExtSubscribers = :Subscriber", conn);
                cmd.Parameters.AddWithValue(":ID", jobId);
                cmd.Parameters.AddWithValue(":Subscriber", Factory.SubscriberID);
                using (OracleDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new EmpirumInvalidDataException(_res.GetTypeString("Exception.WrongIDJob", jobId));

                    JobResult ret = new JobResult();
                    FillJobResult(ret, reader);

                    // A second row with the same ID and subscriber is treated as corrupt data even
                    // though the first was read.
                    if (reader.Read()) //there is another data -> error occurred
                        throw new EmpirumInvalidDataException(_res.GetTypeString("Exception.WrongMultyJobs", jobId));

                    return ret;
                }
            }
        }

        public override int InsertJob(int actionType, int actionCode, int target, Dictionary<JobParameter, string> parameters)
        {
            // Runs before any connection is opened and changes the caller's dictionary in place,
            // so the caller sees the rewritten values afterwards.
            FixParameterReferences(parameters);

            using (OracleConnection conn = (OracleConnection)Factory.OpenConnection())
            {
                using (OracleTransaction transaction = conn.BeginTransaction())
                {
                    OracleCommand nextIDCmd = new OracleCommand("SELECT EMPTASKQUEUE_ID.NEXTVAL FROM DUAL", conn, transaction);
                    // Oracle NUMBER arrives as decimal, hence the unbox to decimal before
                    // narrowing to int.
                    int id = (int)(decimal)nextIDCmd.ExecuteScalar();

                    // Unlike SQL Server, the ID is known before the insert and written explicitly,
                    // so no identity read-back is needed.
                    OracleCommand cmd = new OracleCommand("INSERT INTO EmpTaskQueue (ID, ID_EmpExtSubscribers ,Name, ActionType, ActionCode, TargetObjectType, Status) VALUES (:id, :Subscriber,'talnerex Empirum API', :ActionType, :ActionCode, :Target, 1)", conn, transaction);

                    cmd.Parameters.AddWithValue(":id", id);
                    cmd.Parameters.AddWithValue(":Subscriber", Factory.SubscriberID);
                    cmd.Parameters.AddWithValue(":ActionType", actionType);
                    cmd.Parameters.AddWithValue(":ActionCode", actionCode);
                    cmd.Parameters.AddWithValue(":Target", target);

                    cmd.ExecuteNonQuery();

                    foreach (JobParameter parameter in parameters.Keys)
                    {
                        OracleCommand paramCmd = new OracleCommand(@"INSERT INTO EmpTaskParam (ID_EmpTaskQueue, Name, Value) VALUES (:JobId, :name, :value)", conn, transaction);
                        paramCmd.Parameters.AddWithValue(":JobId", id);
                        paramCmd.Parameters.AddWithValue(":Name", parameter.ToString());
                        paramCmd.Parameters.AddWithValue(":Value", parameters[parameter]);
                        paramCmd.ExecuteNonQuery();
                    }

                    // Any failure before this leaves the transaction uncommitted; disposing it
                    // rolls the inserts back.
                    transaction.Commit();

                    return id;
                }
            }
        }

        public override void DeleteJob(int jobId)
        {
            using (OracleConnection conn = (OracleConnection)Factory.OpenConnection())
            {
                OracleCommand cmd = new OracleCommand("DELETE FROM EmpTaskQueue WHERE ID_EmpExtSubscribers = :Subscriber AND ID = :JobID", conn);
                cmd.Parameters.AddWithValue(":Subscriber", Factory.SubscriberID);
                cmd.Parameters.AddWithValue(":JobID", jobId);
                cmd.ExecuteNonQuery();
            }
        }

        protected override void FillJobResultSpecific(JobResult result, DbDataReader reader)
        {
            // Numeric columns come back as decimal from Oracle, so they are parsed as decimal and
            // narrowed to int.
            result.JobID = (int)ConvertHelper.ParseDecimal(reader["ID"]);
            result.Status = (JobStatus)(int)ConvertHelper.ParseDecimal(reader["Status"], (int)JobStatus.Failed);
            result.ErrorText = ConvertHelper.ParseString(reader["ErrorText"]);
        }

        /// <summary>
        /// Throws NotSupportedException for ClientID; group, parent and software values are each
        /// replaced by the result of QueryIDByString on the matching table and ID column, and other
        /// keys pass unchanged.
        /// </summary>
        private void FixParameterReferences(Dictionary<JobParameter, string> parameters)
        {
            // Keys are copied to an array so the loop can assign dictionary values without
            // enumerating the collection it modifies.
            JobParameter[] keys = new JobParameter[parameters.Keys.Count];
            parameters.Keys.CopyTo(keys, 0);

            foreach (JobParameter i in keys)
            {
                switch (i)
                {
                    case JobParameter.ClientID:
                        throw new NotSupportedException(); //Empirum will always fail when using ComputerID directly
                    case JobParameter.GroupID:
                    case JobParameter.ParentID:
                        // The cast requires the factory to be a DAOOracleFactory; any other
                        // factory throws InvalidCastException.
                        parameters[i] = ((DAOOracleFactory)Factory).QueryIDByString(parameters[i], "TreeDefinition", "ID");
                        break;
                    case JobParameter.SoftwareID:
                        parameters[i] = ((DAOOracleFactory)Factory).QueryIDByString(parameters[i], "Software", "SoftwareID");
                        break;
                }

            }
        }

        #region Resources

        private static readonly ResHelper _res = GRM.GetHelper(typeof(DAOJob));

        #endregion
    }
}
