/*
 * Query for one user's activities, filtered by an integer status and a ticket type.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class UserActivitiesInfo
	{
		[DataMember]
		public Guid UserId { get; set; }

		[DataMember]
		public int Status { get; set; }

		[DataMember]
		public talnerex.SPS.Contracts.ServiceManager.DataContracts.TicketType TicketType { get; set; }
	}
}
