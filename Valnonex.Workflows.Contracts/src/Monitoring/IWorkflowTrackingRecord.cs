/*
 * Common fields of a tracking record: instance and workflow ids, a read-only process id, input
 * arguments and the engine.
 */
using System;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public interface IWorkflowTrackingRecord
    {
        Guid InstanceId { get; set; }

        Guid WorkflowId { get; set; }

        Guid WorkflowProcessId { get; }

        IWorkflowArgument[] InputArguments { get; set; }

        WorkflowEngine Engine { get; set; }
    }
}
