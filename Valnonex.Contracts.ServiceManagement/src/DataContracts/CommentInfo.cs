/*
 * Carries a comment for one object, named by ObjectId, with a portal-visibility switch for the
 * journal entry and the ids of attached files.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class CommentInfo
	{
		[DataMember]
		public Guid ObjectId { get; set; }

		[DataMember]
		public string Comment { get; set; }

		[DataMember]
		public bool JournalEntryVisibleInPortal { get; set; }

		[DataMember]
		public Guid[] FileIds { get; set; }
	}
}
