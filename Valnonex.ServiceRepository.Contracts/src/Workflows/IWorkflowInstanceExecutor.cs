using System;
using System.Collections.Generic;
using Valnonex.Workflows.Contracts.Process;
using Valnonex.Workflows.Contracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;

namespace Valnonex.ServiceRepository.Contracts.Workflows
{
    /// <summary>
    /// Provides methods for execution of workflow instances
    /// </summary>
    public interface IWorkflowInstanceExecutor
    {
        /// <summary>
        /// Execute action asynchronous
        /// </summary>
        /// <param name="action">Action type</param>
        /// <param name="descriptor">Information collected from monitoring for the workflow instance </param>
        void Execute(WorkflowInstanceAction action, WorkflowInstanceDescriptor descriptor);

        /// <summary>
        /// Cancel and Terminate need both processId and instanceId; only Terminate records a
        /// reason.
        /// </summary>
        void Cancel(string workflowName, Guid processId, Guid instanceId);

        void Terminate(string workflowName, Guid processId, Guid instanceId, string reason);

        /// <summary>
        /// Each pair links an instance id with its last tracked state; duplicate keys are possible
        /// because a List is used, not a dictionary.
        /// </summary>
        void CleanUp(List<KeyValuePair<Guid, WorkflowProcessTrackingState>> instances);
    }
}
