using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Data of an incident to create. Null asset values are left as they are; Guid.Empty clears
    /// them.
    /// </summary>
    [DataContract]
    public class IncidentInfo : TicketActivityInfo
    {
        [DataMember]
        public Guid? Asset { get; set; }

        [DataMember]
        public Guid? AffectedAsset { get; set; }

        [DataMember]
        public Guid? AffectedService { get; set; }

        [DataMember]
        public string UserReachableAt { get; set; }
    }
}
