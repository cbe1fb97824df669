using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Orders (object IDs) whose approval is ended from outside, with the reason written to them.
    /// </summary>
    [DataContract]
    public class FinishOrderApprovalInfo
    {
        [DataMember]
        public Guid[] OrdersObjectId { get; set; }

        [DataMember]
        public string Reason { get; set; }
    }
}
