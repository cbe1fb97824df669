using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// One approval of an order as its details show it: who decides (user or role), the state, when
    /// it was decided, whether it went automatically and the forms filled with it.
    /// </summary>
    [DataContract]
    public class ApprovalInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public string ResponsibleUser { get; set; }

        [DataMember]
        public string ResponsibleRole { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public int StateValue { get; set; }

        [DataMember]
        public DateTime ApprovalDate { get; set; }

        [DataMember]
        public bool AutoApproval { get; set; }

        /// <summary>
        /// Whether the current user (or one they stand in for) decides this approval.
        /// </summary>
        [DataMember]
        public bool CurrentUserApproval { get; set; }

        [DataMember]
        public CustomFormInfo[] CustomForms { get; set; }

        [DataMember]
        public Guid CustomFormId { get; set; }
    }
}
