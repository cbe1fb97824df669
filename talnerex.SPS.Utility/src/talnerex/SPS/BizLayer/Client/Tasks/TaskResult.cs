using System;

namespace talnerex.SPS.BizLayer.Client.Tasks
{
    /// <summary>
    /// Outcome of running a task: the url to open (with the held data context) or the question to ask first.
    /// </summary>
    public class TaskResult
    {
        public TaskInfo Task { get; set; }

        public Guid ContextID { get; set; }

        public string Url { get; set; }

        /// <summary>The task did not run: the user must confirm ConfirmationText first.</summary>
        public bool ConfirmationRequired { get; set; }

        public string ConfirmationText { get; set; }
    }
}
