using System;
using System.Collections.Generic;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Workflows;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.Services.Workflow
{
    /// <summary>
    /// Hands out the executor that controls running workflow instances; every engine and
    /// instance is reached through the workflow instance service the host registers.
    /// </summary>
    public class WorkflowInstanceFactory : IWorkflowInstanceFactory
    {
        public IWorkflowInstanceExecutor GetExecuter(WorkflowEngine? engine = null, Guid? instanceId = null)
        {
            return new WorkflowInstanceExecutor(ContainerFactory.Resolver.Get<IWorkflowInstanceService>());
        }
    }

    /// <summary>
    /// Controls workflow instances by their process object id through the workflow instance
    /// service.
    /// </summary>
    public class WorkflowInstanceExecutor : IWorkflowInstanceExecutor
    {
        private readonly IWorkflowInstanceService _service;

        public WorkflowInstanceExecutor(IWorkflowInstanceService service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            _service = service;
        }

        public void Execute(WorkflowInstanceAction action, WorkflowInstanceDescriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));
            var processIds = new[] { descriptor.Id };
            switch (action)
            {
                case WorkflowInstanceAction.Cancel:
                    _service.Cancel(processIds);
                    break;
                case WorkflowInstanceAction.Terminate:
                    _service.Terminate(processIds);
                    break;
                case WorkflowInstanceAction.Suspend:
                    _service.Suspend(processIds);
                    break;
                case WorkflowInstanceAction.Resume:
                    _service.Resume(processIds);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        public void Cancel(string workflowName, Guid processId, Guid instanceId)
        {
            _service.Cancel(new[] { processId });
        }

        /// <summary>
        /// The instance service takes no reason; it is not passed on.
        /// </summary>
        public void Terminate(string workflowName, Guid processId, Guid instanceId, string reason)
        {
            _service.Terminate(new[] { processId });
        }

        /// <summary>
        /// The workflow instance service offers no clean-up of stored instances.
        /// </summary>
        public void CleanUp(List<KeyValuePair<Guid, WorkflowProcessTrackingState>> instances)
        {
            throw new NotSupportedException("The workflow instance service has no clean-up of workflow instances.");
        }
    }
}
