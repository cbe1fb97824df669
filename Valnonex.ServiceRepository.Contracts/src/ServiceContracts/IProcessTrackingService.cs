/*
 * Public WCF contract for process tracking. Clients record a workflow start and end, and a process
 * end, suspend, resume and step start. They can also query process info, related objects, search
 * results and the hierarchy. WorkflowProcessStart here takes a ProcessStartRecord, whereas the
 * internal workflow manager takes a WorkflowTrackingRecord. GetProcessesStateInfo has no
 * OperationContract, so WCF does not expose it over the wire.
 */
using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    /// <summary>
    /// Exposed public process management interface that allows other client services to view process information
    /// </summary>
    [ServiceContract(Namespace = "http://valnonex.com/Processes/ProcessTracing/v1")]
    public interface IProcessTrackingService
    {
        #region Contract

        /// <summary>
        /// Takes a ProcessStartRecord and, unlike the tracking manager's ProcessStart, has no state
        /// parameter.
        /// </summary>
        [OperationContract]
        void WorkflowProcessStart(ProcessStartRecord record);

        [OperationContract]
        Guid WorkflowProcessEnd(Guid workflowInstanceId, ProcessEndRecord record);

        [OperationContract]
        void ProcessEnd(ProcessEndRecord record);

        [OperationContract]
        void ProcessSuspend(ProcessSuspendRecord record);

        [OperationContract]
        void ProcessResume(ProcessResumeRecord record);

        [OperationContract]
        void ProcessStepStart(ProcessStepStartRecord record);

        /// <summary>
        /// Has no OperationContract, so WCF clients cannot call it. Its defaults let in-process
        /// callers omit initialState (NotSet) and reason (ApplicationStateChange).
        /// </summary>
        void UpdateProcessState(Guid processId,
            ProcessTrackingState targetState,
            string details,
            DateTime eventTime,
            bool processEnd,
            ProcessTrackingState initialState = ProcessTrackingState.NotSet,
            WorkflowProcessTrackingStateReason reason = WorkflowProcessTrackingStateReason.ApplicationStateChange);

        [OperationContract]
        ProcessTrackingInfo GetProcessInfo(Guid processId);

        [OperationContract]
        ProcessRelatedObject[] GetProcessRelatedObjects(Guid processId);

        /// <summary>
        /// Returns basic info only; full details for a single process come from GetProcessInfo.
        /// </summary>
        [OperationContract]
        ProcessBasicInfo[] FindProcesses(ProcessTrackingSearchCreteria criteria);

        [OperationContract]
        ProcessHierarchyInfo GetProcessHierarchy(Guid processId);

        /// <summary>
        /// Get information about workflow processes state.
        /// </summary>
        /// <param name="wfProcessIds">Process identifiers.</param>
        /// <returns>Information about workflow processes state.</returns>
        WfProcessStateInfo[] GetProcessesStateInfo(Guid[] wfProcessIds);

        #endregion
    }
}
