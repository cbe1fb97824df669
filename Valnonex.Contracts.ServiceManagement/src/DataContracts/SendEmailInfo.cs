/*
 * Adds the target incident and a switch to add the recipients to that incident's attached users.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class SendEmailInfo : SendBaseEmailInfo
	{
		[DataMember]
		public Guid IncidentId { get; set; }

		[DataMember]
		public bool AddRecipientsToAttachedUsers { get; set; }
	}
}
