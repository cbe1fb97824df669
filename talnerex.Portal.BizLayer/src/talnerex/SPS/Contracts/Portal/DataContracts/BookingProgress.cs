using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The progress chain of one booking of an order.
    /// </summary>
    [DataContract]
    public class BookingProgress
    {
        [DataMember]
        public Guid BookingId { get; set; }

        [DataMember]
        public ProgressChainItem[] ProgressChain { get; set; }
    }
}
