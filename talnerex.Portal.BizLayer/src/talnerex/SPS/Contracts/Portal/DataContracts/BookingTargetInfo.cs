using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A booking or cart item (ID) of a service and the display names of its targets by target ID,
    /// as the dependency checks (required and excluding services) compare them.
    /// </summary>
    [DataContract]
    public class BookingTargetInfo
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid ServiceID { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public Guid TargetID { get; set; }

        /// <summary>
        /// The technical target chosen per recipient.
        /// </summary>
        [DataMember]
        public CatalogServiceTargetData[] TargetData { get; set; }

        [DataMember]
        public Dictionary<Guid, string> TargetDisplayNameByID { get; set; }
    }
}
