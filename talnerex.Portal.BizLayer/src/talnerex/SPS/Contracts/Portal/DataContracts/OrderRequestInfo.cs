using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Order (object ID) whose details are loaded, in the given currency, optionally without the
    /// progress chain and with the approvals.
    /// </summary>
    [DataContract]
    public class OrderRequestInfo
    {
        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public bool SkipLoadProgress { get; set; }

        [DataMember]
        public string TotalCostsCurrencyCode { get; set; }

        [DataMember]
        public bool LoadApprovals { get; set; }
    }
}
