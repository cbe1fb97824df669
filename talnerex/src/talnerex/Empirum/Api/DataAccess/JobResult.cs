namespace talnerex.Empirum.Api.DataAccess
{
    /// <summary>
    /// A row of the deployment server's job queue, as DAOJob.QueryJobResult reads it.
    /// </summary>
    public class JobResult
    {
        public int JobID { get; set; }
        public JobStatus Status { get; set; }
        public string ErrorText { get; set; }
    }
}
