/*
 * Request for IWorkflowProcessManager.UpdateProcessState that moves a process from an initial to a
 * target tracking state, with reason, details, event time, worker name and whether the process
 * ends.
 */
using System;

namespace Valnonex.Workflows.Contracts.Process
{
    public class UpdateProcessStateInfo
    {
        public Guid ProcessId { get; set; }

        public Guid InstanceId { get; set; }

        public WorkflowProcessTrackingState TargetState { get; set; }

        public WorkflowProcessTrackingState InitialState { get; set; }

        public WorkflowProcessTrackingStateReason TargetStateReason { get; set; }

        public string Details { get; set; }

        public DateTime EventTime { get; set; }

        public bool ProcessEnd { get; set; }
        
        public string WorkerName { get; set; }
    }
}
