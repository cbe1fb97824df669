using System;

namespace Valnonex.Workflows.Contracts.Models
{
    /// <summary>
    /// Callback interface to handle async subworkflow completed event.
    /// </summary>
    public interface IWorkflowActivationCallback
    {
        /// <summary>
        /// Carries the same InstanceId and BookmarkName pair that
        /// IWorkflowActivationProxy.ResumeWorkflow takes.
        /// </summary>
        string WorkflowName { get; set; }

        Guid InstanceId { get; set; }

        string BookmarkName { get; set; }

        Guid ProcessId { get; set; }
    }
}
