/*
 * Declares a factory that creates a workflow activation proxy from a workflow's name, version and
 * id, with an optional monitoring level and engine.
 */
using Valnonex.Workflows.Contracts.Monitoring;
using Valnonex.Workflows.Contracts.Process;
using System;
using Valnonex.Workflows.Contracts.Models;

namespace Valnonex.ServiceRepository.Contracts.Workflows
{
    public interface IWorkflowFactoryActivator
    {
        IWorkflowActivationProxy Create(string workflowName, Guid versionId, Guid workflowId, WorkflowMonitoringLevel? monitoringLevel, WorkflowEngine? engine, string binariesHash);
    }
}
