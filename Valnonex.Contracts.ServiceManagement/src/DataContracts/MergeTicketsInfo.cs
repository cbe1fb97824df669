/*
 * Carries a request to merge the tickets in ObjectIds into TargetObjectId, with switches for what
 * is copied to or set on the target and whether the merged tickets are closed.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[Serializable]
	[DataContract]
	public class MergeTicketsInfo
	{
		/// <summary>
		/// Virtual, so MergeIncidentsInfo can supply a fixed type through an override while this
		/// stays the serialized data member.
		/// </summary>
		[DataMember]
		public virtual Guid TypeId { get; set; }

		[DataMember]
		public Guid[] ObjectIds { get; set; }

		[DataMember]
		public Guid TargetObjectId { get; set; }

		[DataMember]
		public bool CloseMergedActivities { get; set; }

		[DataMember]
		public int Reason { get; set; }

		[DataMember]
		public DateTime? ReminderDate { get; set; }

		[DataMember]
		public bool CopyJournal { get; set; }

		[DataMember]
		public bool SetSla { get; set; }

		[DataMember]
		public bool SetCategoryAndRole { get; set; }

		[DataMember]
		public bool CopyAttachments { get; set; }

		[DataMember]
		public bool CopySolution { get; set; }

		[DataMember]
		public bool SetOla { get; set; }

		/// <summary>
		/// Leaves the workflows waiting on the merged tickets suspended when they are closed.
		/// </summary>
		[DataMember]
		public bool DisableProceedWorkflow { get; set; }
	}
}
