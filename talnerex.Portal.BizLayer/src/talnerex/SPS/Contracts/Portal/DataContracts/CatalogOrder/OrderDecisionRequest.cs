using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder
{
    /// <summary>
    /// A decider's decision on an order: DecideBookings (fragment IDs) limits it to those
    /// bookings, null or empty means the whole order; DecideRelatedBookings extends it to the
    /// bookings related to them; the attachments in AttachmentFolder go to the approval tasks.
    /// </summary>
    [DataContract]
    public class OrderDecisionRequest
    {
        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public Guid[] DecideBookings { get; set; }

        [DataMember]
        public bool DecideRelatedBookings { get; set; }

        [DataMember]
        public string AttachmentFolder { get; set; }
    }
}
