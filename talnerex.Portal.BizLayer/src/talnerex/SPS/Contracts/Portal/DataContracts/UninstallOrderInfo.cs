using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// An uninstallation order for the given bookings, optionally approved automatically.
    /// </summary>
    [DataContract]
    public class UninstallOrderInfo : OrderInfo
    {
        [DataMember]
        public Guid[] BookingIds { get; set; }

        [DataMember]
        public bool AutomaticApproval { get; set; }
    }
}
