using System;
using talnerex.SPS.BizLayer.Client;

namespace talnerex.SPS.BizLayer.Client.Tasks.Contexts
{
    /// <summary>
    /// The data a page hands to a task, held by the TaskManager under its ID.
    /// </summary>
    [Serializable]
    public class DataContext
    {
        public Guid ID { get; set; }

        /// <summary>How the task run on this context ended (reported by the task's page).</summary>
        public TaskExecutionResult ActionResult { get; set; }
    }
}
