/*
 * Holds a snapshot of one workflow process's tracking state: the process, instance, workflow
 * version, workflow and component ids, the engine, the state and its reason, the inputs and a
 * pending bookmark.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
    using System;

    using Valnonex.Workflows.Contracts.Process;

    public class WfProcessStateInfo
    {
        #region Public Properties

        public Guid ProcessId { get; set; }

        public WorkflowProcessTrackingState State { get; set; }

        public WorkflowProcessTrackingStateReason StateReason { get; set; }

        public Guid InstanceId { get; set; }

        public Guid WorkflowVersionId { get; set; }

        public Guid WorkflowId { get; set; }

        public Guid ComponentId { get; set; }

        public string WorkflowName { get; set; }

        public WorkflowEngine Engine { get; set; }

        /// <summary>
        /// InputArguments and BookmarkInputArguments are plain strings, so their encoding is left
        /// to the code that fills them.
        /// </summary>
        public string InputArguments { get; set; }

        public string BookmarkName { get; set; }

        public string BookmarkInputArguments { get; set; }

        public bool HasPersistencePoint { get; set; }
        #endregion
    }
}
