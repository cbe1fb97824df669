/*
 * Data contract for one step of an LDAP run: the LdapStep value and its display name, start and
 * optional end time, step progress, result, message and related objects. End is nullable while
 * Start is not.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector.Ldap
{
    [DataContract]
    public class StepInfo
    {
        [DataMember]
        public LdapStep Step { get; set; }
        [DataMember]
        public string StepName { get; set; }
        [DataMember]
        public DateTime Start { get; set; }
        [DataMember]
        public DateTime? End { get; set; }
        [DataMember]
        public int StepProgress { get; set; }
        [DataMember]
        public ExecutionResult ExecutionResult { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public RelatedObject[] RelatedObjects { get; set; }
    }
}
