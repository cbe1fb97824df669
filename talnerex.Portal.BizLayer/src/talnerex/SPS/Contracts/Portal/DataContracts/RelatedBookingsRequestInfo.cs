using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Bookings (object IDs) of a user; CheckRelated also looks up the bookings related to them,
    /// and UserIsCostCenterDecider tells whether the user decides for the cost center.
    /// </summary>
    [DataContract]
    public class RelatedBookingsRequestInfo
    {
        [DataMember]
        public Guid[] BookingIds { get; set; }

        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public bool UserIsCostCenterDecider { get; set; }

        [DataMember]
        public bool CheckRelated { get; set; }
    }
}
