using System;
using Valnonex.Workflows.Contracts.Monitoring;

namespace Valnonex.Workflows.Contracts.Process
{
    /// <summary>
    /// Represent a contract of main manager of workflow processes in SAP
    /// </summary>
    public interface IWorkflowProcessManager
    {
        /// <summary>
        /// For processing common behavior on begin ot project
        /// </summary>
        /// <param name="record">Record of processed wf</param>
        /// <param name="state">Help to determine a state of project after startup</param>
        void ProcessStart(CommonProcessRecord record, WorkflowProcessTrackingState state = WorkflowProcessTrackingState.Active);
        
        void AddRelatedObjects(Guid processId, IObjectReference[] objects);

        /// <summary>
        /// For updating state of processed project
        /// </summary>
        /// <param name="processState">New (updated) state of project</param>
        void UpdateProcessState(UpdateProcessStateInfo processState);

        void SetWorkflowInstance(UpdateWorkflowProcessInstance updateInstance);

        /// <summary>
        /// Notify the service that instance of process is persisted in the database.
        /// </summary>
        /// <param name="processId">The process id</param>
        void NotifyProcessPersisted(Guid processId);

        /// <summary>
        /// Resumes the bookmark by specified instance id and bookmark name.  The instance parameter is used to access the workflow process in the cache.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="bookmarkName">Name of the bookmark.</param>
        /// <param name="bookmarkValue">The bookmark value.</param>
        void WorkflowProcessResumeBookmark(Guid instanceId, string bookmarkName, object bookmarkValue);

        /// <summary>
        /// Returns a process ID by the instance ID.
        /// </summary>
        /// <param name="instanceId">Instance ID.</param>
        /// <returns>Found process Id or ${link Guid#Empty} if not found one.</returns>
        Guid GetProcessIdByInstanceId(Guid instanceId);

        (Guid processId, bool deleted) GetProcessInfoByInstanceId(Guid instanceId);

        Guid GetWorkflowVersionIdByProcessId(Guid processId);
    }
}
