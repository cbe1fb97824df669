/*
 * Links a process to its workflow instance at an event time, for SetWorkflowInstance.
 */
using System;

namespace Valnonex.Workflows.Contracts.Process
{
    public class UpdateWorkflowProcessInstance
    {
        public Guid ProcessId { get; set; }

        public Guid InstanceId { get; set; }

        public DateTime EventTime { get; set; }
    }
}
