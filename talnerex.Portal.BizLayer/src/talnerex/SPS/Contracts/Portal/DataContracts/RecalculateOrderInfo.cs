using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Order (object ID) whose costs are recalculated in the given currency; OrderType is the
    /// stored order type value.
    /// </summary>
    [DataContract]
    public class RecalculateOrderInfo
    {
        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public int OrderType { get; set; }

        [DataMember]
        public string CostsCurrencyCode { get; set; }

        [DataMember]
        public bool ConsiderOnlyCurrentUserApprovals { get; set; }
    }
}
