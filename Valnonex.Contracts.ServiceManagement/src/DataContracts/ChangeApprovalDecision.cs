/*
 * Single approval decision: the inherited agreed flag and comments, plus the ids of one change
 * approval and its change.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class ChangeApprovalDecision : ChangeApprovalDecisionBase
    {
        [DataMember]
        public Guid ChangeApprovalObjectId { get; set; }
        [DataMember]
        public Guid ChangeObjectId { get; set; }
    }
}
