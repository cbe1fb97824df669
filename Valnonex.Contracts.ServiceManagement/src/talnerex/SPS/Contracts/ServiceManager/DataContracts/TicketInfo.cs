using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Ticket data the suitable SLAs are chosen by: type, priority, category, service, asset,
    /// the initiating user and the creation date.
    /// </summary>
    [DataContract]
    public class TicketInfo
    {
        [DataMember]
        public TicketType TicketType { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public Guid Category { get; set; }

        [DataMember]
        public Guid Service { get; set; }

        [DataMember]
        public Guid Asset { get; set; }

        [DataMember]
        public Guid User { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }
    }
}
