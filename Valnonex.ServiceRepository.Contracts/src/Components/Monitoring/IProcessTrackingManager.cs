/*
 * Defines the process tracking states and the manager contract that records a process life cycle:
 * start, step start, suspend, resume and end. It also covers direct state and worker updates and
 * linking related objects. Query members return a process's info, related objects and hierarchy,
 * and look up state for a batch of process ids. A separate handler interface receives instance
 * start and completion events from workflow workers.
 */
using System;
using System.Activities.Tracking;
using System.Runtime.Serialization;
using System.ServiceModel;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
	/// <summary>
	/// After NotSet (0), each state is a distinct power of two from 1 to 2048, so a set of states
	/// fits in one int bitmask, for example Active | Suspended = 33.
	/// </summary>
	[DataContract]
	public enum ProcessTrackingState
	{
		[EnumMember]
		NotSet = 0,
		[EnumMember]
		Active = 1,
		[EnumMember]
		Completed = 2,
		[EnumMember]
		Failed = 4,
		[EnumMember]
		Terminated = 8,
		[EnumMember]
		Canceled = 16,
		[EnumMember]
		Suspended = 32,
		[EnumMember]
		Queued = 64,
		[EnumMember]
		Executing = 128,
		[EnumMember]
		Terminating = 256,
		[EnumMember]
		Canceling = 512,
		[EnumMember]
		Suspending = 1024,
		[EnumMember]
		Starting = 2048
	}

	/// <summary>
	/// Process management API exposed by internal service repository to the service repository itself
	/// </summary>
	[ServiceContract]
	public interface IProcessTrackingManager
	{
		ProcessTrackingInfo GetProcessInfo(Guid processId);

		ProcessRelatedObject[] GetProcessRelatedObjects(Guid processId);

		ProcessBasicInfo[] FindProcesses(ProcessTrackingSearchCreteria criteria);

		/// <summary>
		/// A new process is recorded as Active unless the caller passes another state.
		/// </summary>
		void ProcessStart(ProcessStartRecord record, ProcessTrackingState state = ProcessTrackingState.Active);

		void ProcessEnd(ProcessEndRecord record);

		void ProcessSuspend(ProcessSuspendRecord record);

		void ProcessResume(ProcessResumeRecord record);

		/// <summary>
		/// Takes both the target state and the initial state, plus the event time, details, an end
		/// flag and a reason, in a single call.
		/// </summary>
		void UpdateProcessState(Guid processId, ProcessTrackingState targetState, string details, DateTime eventTime, bool processEnd, ProcessTrackingState initialState, WorkflowProcessTrackingStateReason reason);

		void UpdateProcessWorker(Guid processId, string workerName);

		void ProcessStepStart(ProcessStepStartRecord record);

		/// <summary>
		/// Only this member carries OperationContract, so it is the one member of this
		/// ServiceContract that WCF exposes to clients.
		/// </summary>
		[OperationContract]
		void AddRelatedObjects(Guid processId, Valnonex.Workflows.Contracts.IObjectReference[] objects);

		ProcessHierarchyInfo GetProcessHierarchy(Guid processId);

		/// <summary>
		/// Get information about workflow processes state.
		/// </summary>
		/// <param name="wfProcessIds">Process identifiers.</param>
		/// <returns>Information about workflow processes state.</returns>
		WfProcessStateInfo[] GetProcessesStateInfo(Guid[] wfProcessIds);
	}

	/// <summary>
	/// Events from workflow worker
	/// </summary>
	public interface IWorkflowInstanceEventHandler
	{
		/// <summary>
		/// Receives the end record when an instance finishes; OnStarted pairs a process id with its
		/// workflow instance id.
		/// </summary>
		void OnCompleted(WorkflowInstanceEndRecord result);

		void OnStarted(Guid processId, Guid instanceId);
	}
}
