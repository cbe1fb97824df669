/*
 * Pairs a request to create approval tasks for a change, which names decision makers both as users
 * and as roles, with a result that returns the created task ids and a workflow bookmark id.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class CreateChangeApprovalInfo
	{
		[DataMember]
		public Guid ChangeObjectId { get; set; }

		[DataMember]
		public Guid[] DecisionMakers { get; set; }

		[DataMember]
		public Guid[] DecisionMakerRoles { get; set; }

		[DataMember]
		public Guid WorkflowProcessInstanceId { get; set; }

		[DataMember]
		public bool EverbodyMustAgree { get; set; }
	}

	[DataContract]
	public class CreateChangeApprovalResult
	{
		[DataMember]
		public Guid[] ApprovalTaskIds { get; set; }

		[DataMember]
		public Guid WorkflowBookmarkId { get; set; }
	}
}
