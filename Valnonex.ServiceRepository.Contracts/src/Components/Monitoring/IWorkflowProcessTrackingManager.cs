/*
 * Extends the process tracking manager with members keyed by workflow instance id. These cover
 * starting a process from a tracking record, resuming a bookmark, ending a process and returning a
 * Guid, and setting or finding the instance. It also reads input arguments by instance id or by
 * process id.
 */
using System;
using System.Activities;
using System.Activities.Tracking;
using System.Runtime.Serialization;
using System.ServiceModel;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
	/// <summary>
	/// Initial and Object equal Root (1). They carry no EnumMember, so they never appear as a
	/// separate value on the wire.
	/// </summary>
	[DataContract]
	public enum ProcessObjectRelationType
	{
		[EnumMember]
		Root = 1,
		[EnumMember]
		Related = 2,
		[EnumMember]
		Child = 3,
		// The object a process was started for.
		Initial = Root,
		Object = Root
	}

	/// <summary>
	/// Process management API exposed by internal service repository to workflows
	/// </summary>
	[ServiceContract]
	public interface IWorkflowProcessTrackingManager : IProcessTrackingManager
	{
        void WorkflowProcessStart(WorkflowTrackingRecord record);

		void WorkflowProcessResumeBookmark(WorkflowTrackingRecord record, string bookmarkName);

		Guid WorkflowProcessEnd(Guid workflowInstanceId, ProcessEndRecord record);

		void SetWorkflowInstance(UpdateWorkflowProcessInstance updateInstance);

		Guid GetProcessByInstanceId(Guid workflowInstanceId);

        WorkflowArgument[] GetInputArguments(Guid workflowInstanceId);

        WorkflowArgument[] GetInputArgumentsByProcessId(Guid processId);
	}
}
