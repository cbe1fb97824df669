/*
 * Adds incident fields to the ticket update request; the nullable members let null mean that a
 * value is absent, which the deserialization callback makes explicit.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [Serializable]
    [DataContract]
	public class UpdateIncidentInfo : UpdateTicketInfo
	{
		[DataMember(IsRequired = false)]
		public Guid? Asset { get; set; }

		[DataMember(IsRequired = false)]
		public Guid? AffectedAsset { get; set; }

		[DataMember(IsRequired = false)]
		public Guid? AffectedService { get; set; }

		[DataMember]
		public string UserReachableAt { get; set; }

		[DataMember]
		public bool SkipRaiseCoRuEvent { get; set; }

        /// <summary>
        /// Runs before members are read. Members missing from the payload arrive as null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Asset = null;
            AffectedAsset = null;
            AffectedService = null;
            UserReachableAt = null;
            // ActivityTicketType is no data member, and its initializer does not run during
            // deserialization, so this line is what gives a received instance the Incident value.
            ActivityTicketType = TicketType.Incident;
        }

        public TicketType ActivityTicketType { get; set; } = TicketType.Incident;
    }
}
