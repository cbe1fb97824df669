using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Closes incidents. In-process the ids are passed beside it; over the service, Id names the
    /// incident.
    /// </summary>
    [DataContract]
    public class IncidentCloseInfo : TicketCloseInfo
    {
        [DataMember]
        public Guid AffectedAsset { get; set; }

        [DataMember]
        public Guid AffectedService { get; set; }

        [DataMember]
        public Guid[] CausedByTickets { get; set; }

        [DataMember]
        public bool CloseRelatedIncidents { get; set; }

        [DataMember]
        public bool RetireAnnouncement { get; set; }
    }
}
