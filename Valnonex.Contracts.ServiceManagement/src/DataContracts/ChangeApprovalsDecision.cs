/*
 * Bulk form of ChangeApprovalDecision: one agreed flag and one comment, carried with an array of
 * approval ids and an array of change ids.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class ChangeApprovalsDecision : ChangeApprovalDecisionBase
    {
        [DataMember]
        public Guid[] ChangeApprovalsObjectId { get; set; }
        [DataMember]
        public Guid[] ChangesObjectId { get; set; }
    }
}
