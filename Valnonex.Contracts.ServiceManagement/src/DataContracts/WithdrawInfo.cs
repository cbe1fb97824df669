/*
 * Withdrawal request for one object, with a reason text and portal visibility.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class WithdrawInfo
	{
		[DataMember]
		public Guid ObjectId { get; set; }

		[DataMember]
		public string Reason { get; set; }

		[DataMember]
		public bool JournalEntryVisibleInPortal { get; set; }

		/// <summary>
		/// Set only on construction; a deserialized message without EntityType leaves it null.
		/// </summary>
		[DataMember]
		public string EntityType { get; set; } = "SPSActivityTypeIncident";
	}
}
