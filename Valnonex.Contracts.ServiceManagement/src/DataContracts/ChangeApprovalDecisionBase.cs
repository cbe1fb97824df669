/*
 * Abstract base holding the fields every approval decision shares: whether it was agreed and the
 * comments.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public abstract class ChangeApprovalDecisionBase
    {
        [DataMember]
        public bool Agreed { get; set; }
        [DataMember]
        public string Comments { get; set; }
    }
}
