using System;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;

namespace Valnonex.Services.Workflow
{
    /// <summary>
    /// Manages a running workflow by its instance and process ids through the workflow instance
    /// service the host registers.
    /// </summary>
    public class WorkflowManagementFactory
    {
        /// <summary>
        /// Cancels the process; the instance service addresses processes by their process id only.
        /// </summary>
        public void Cancel(Guid workflowInstanceId, Guid processId)
        {
            ContainerFactory.Resolver.Get<IWorkflowInstanceService>().Cancel(new[] { processId });
        }
    }
}
