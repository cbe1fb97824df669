/*
 * Reopen request for the tickets in ObjectIds, with a text reason.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class ReopenTicketCommonInfo
	{
		[DataMember]
		public virtual Guid TypeId { get; set; }

		[DataMember]
		public Guid[] ObjectIds { get; set; }

		[DataMember]
		public string Reason { get; set; }

		/// <summary>
		/// Deserialization skips this initializer, so a message without EntityType leaves it null.
		/// </summary>
		[DataMember]
		public string EntityType { get; set; } = "SPSActivityTypeIncident";
	}
}
