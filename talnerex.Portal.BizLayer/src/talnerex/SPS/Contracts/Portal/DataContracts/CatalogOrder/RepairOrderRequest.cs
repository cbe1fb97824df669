using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder
{
    /// <summary>
    /// A repair order for the given bookings, optionally approved automatically.
    /// </summary>
    [DataContract]
    public class RepairOrderRequest
    {
        [DataMember]
        public OrderInfo Order { get; set; }

        [DataMember]
        public Guid[] BookingIds { get; set; }

        [DataMember]
        public bool AutomaticApproval { get; set; }
    }
}
