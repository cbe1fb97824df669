using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// What the escalation points of a ticket are calculated from: SLA, priority, ticket type
    /// (null: any), creation date and the periods the ticket was paused.
    /// </summary>
    [DataContract]
    public class ActivityEscalationRequestData
    {
        [DataMember]
        public Guid SlaID { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public int? TicketType { get; set; }

        [DataMember]
        public DateTime CreateDate { get; set; }

        [DataMember]
        public PausingPeriod[] PausingData { get; set; }
    }
}
