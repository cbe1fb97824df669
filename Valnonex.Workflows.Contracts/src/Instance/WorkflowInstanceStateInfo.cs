using System;

namespace Valnonex.Workflows.Contracts.Instance
{
    /// <summary>
    /// Represents an instance of a workflow.
    /// </summary>
    public class WorkflowInstanceStateInfo
    {
        /// <summary>
        /// Gets or sets the ID of the workflow instance.
        /// </summary>
        /// <value>
        /// The instance id.
        /// </value>
        public Guid InstanceId { get; set; }

        /// <summary>
        /// Gets or sets the state of the instance.
        /// </summary>
        /// <value>
        /// The state of the instance.
        /// </value>
        public WorkflowInstanceState InstanceState { get; set; }

        /// <summary>
        /// Gets or sets the time the instance is scheduled to be loaded into memory based on a pending timer.
        /// </summary>
        /// <value>
        /// The pending timer.
        /// </value>
        public DateTime? PendingTimer { get; set; }

        /// <summary>
        /// Gets or sets the comma separated list of open bookmarks a workflow instance is blocked on
        /// </summary>
        /// <value>
        /// The blocking bookmarks.
        /// </value>
        public string BlockingBookmarks { get; set; }
    }
}
