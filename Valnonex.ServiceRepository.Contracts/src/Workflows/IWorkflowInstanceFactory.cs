/*
 * Returns a workflow instance executor. The engine and instance id are optional and both default
 * to null.
 */
using Valnonex.Workflows.Contracts.Process;
using System;

namespace Valnonex.ServiceRepository.Contracts.Workflows
{
    public interface IWorkflowInstanceFactory
    {
        IWorkflowInstanceExecutor GetExecuter(WorkflowEngine? engine = null, Guid? instanceId = null);
    }
}
