/*
 * Carries a request to pause the tickets in ObjectIds until ReminderDate, with comments, a reason
 * code and an escalation switch.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class PauseTicketsInfo
	{
		[DataMember]
		public virtual Guid TypeId { get; set; }

		[DataMember]
		public Guid[] ObjectIds { get; set; }

		/// <summary>
		/// Not nullable, so a message without it yields DateTime.MinValue.
		/// </summary>
		[DataMember]
		public DateTime ReminderDate { get; set; }

		[DataMember]
		public string Comments { get; set; }

		[DataMember]
		public int Reason { get; set; }

	    [DataMember]
	    public bool NotEscalateWhilePaused { get; set; }
    }
}
