using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The ticket (incident or service request, by type name) an order is placed from, what
    /// happens to it while the ordered services are provisioned, and the comments written to it.
    /// </summary>
    [DataContract]
    public class HandlingTicketInfo
    {
        [DataMember]
        public Guid TicketObjectId { get; set; }

        [DataMember]
        public string TicketTypeName { get; set; }

        [DataMember]
        public int RelatedTicketHandling { get; set; }

        [DataMember]
        public ActivityAction Action { get; set; }

        [DataMember]
        public Guid[] ServiceIds { get; set; }

        [DataMember]
        public string PauseTicketAndProceedProvisioningComments { get; set; }

        [DataMember]
        public string TicketWillBeClosedAfterProvisioningComments { get; set; }
    }
}
