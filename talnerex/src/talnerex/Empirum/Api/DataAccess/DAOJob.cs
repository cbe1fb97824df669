using System.Data.Common;
using System.Collections.Generic;
using Valnonex.Resources;

namespace talnerex.Empirum.Api.DataAccess
{
    /// <summary>
    /// This is the shared job-queue logic; the SQL Server and Oracle subclasses supply the SQL and
    /// the column type conversions.
    /// </summary>
    public abstract class DAOJob : DAOObject
    {

        /// <summary>
        /// Insert a new job into Empirum job queue
        /// </summary>
        /// <param name="actionType">action type of the job</param>
        /// <param name="actionCode">action code of the job</param>
        /// <param name="target">target of the job</param>
        /// <param name="parameters">job parameters</param>
        /// <returns>ID of the newly inserted job</returns>
        public abstract int InsertJob(int actionType, int actionCode, int target, Dictionary<JobParameter, string> parameters);

        /// <summary>
        /// Query the result of a job
        /// </summary>
        /// <param name="jobId">ID of the job</param>
        /// <returns>JobResult instance</returns>
        public abstract JobResult QueryJobResult(int jobId);

        /// <summary>
        /// Delete a job from Empirum job queue
        /// </summary>
        /// <param name="jobId">ID of the job</param>
        public abstract void DeleteJob(int jobId);

        /// <summary>
        /// Fill data from database to JobResult (specific to database)
        /// </summary>
        /// <param name="result">JobResult instance to fill</param>
        /// <param name="reader">Reader from which to get data</param>
        protected abstract void FillJobResultSpecific(JobResult result, DbDataReader reader);

        /// <summary>
        /// Fill data from database to JobResult
        /// </summary>
        /// <param name="result">JobResult instance to fill</param>
        /// <param name="reader">Reader from which to get data</param>
        public void FillJobResult(JobResult result, System.Data.Common.DbDataReader reader)
        {
            // The database-specific fill runs first so that the status check below sees the value
            // read from the row.
            FillJobResultSpecific(result, reader);

            if (result.Status == JobStatus.Running)
            {
                //This is required because after a job is done, Empirum does not automatically 
                //change the status to Success/Failed.
                result.Status = JobStatus.Successful;
            }
        }

        /// <summary>
        /// Get statement which queries status of current jobs
        /// </summary>
        /// <param name="lowestJobID">lowest job ID</param>
        /// <returns>SQL statement</returns>
        public string GetStatusStatement(int lowestJobID)
        {
            // Both values are ints, so formatting them straight into the text cannot break the
            // statement. The query returns only this subscriber's jobs with an ID at or above
            // lowestJobID.
            return string.Format(@"SELECT ID, Status, ErrorText 
FROM EmpTaskQueue 
WHERE ID >= {0} AND ID_EmpExtSubscribers = {1}", lowestJobID, Factory.SubscriberID);
        }

        #region Resources

        private static readonly ResHelper _res = GRM.GetHelper(typeof(DAOJob));

        #endregion
    }
}
