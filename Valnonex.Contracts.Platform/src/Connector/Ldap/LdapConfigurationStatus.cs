/*
 * Data contract describing one LDAP configuration's run: its domain, workflow, overall progress
 * and result, per-step details, timing, package size, queue name and exception text. End is
 * nullable, unlike Start, and Steps is a List that starts null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector.Ldap
{
    [DataContract]
    public class LdapConfigurationStatus
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        [DataMember]
        public Guid DomainId { get; set; }

        [DataMember]
        public bool IsPartialImport { get; set; }

        [DataMember]
        public List<StepInfo> Steps { get; set; }

        [DataMember]
        public ExecutionResult ExecutionResult { get; set; }

        [DataMember]
        public Guid WorkflowId { get; set; }

        [DataMember]
        public int Progress { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public long PackageSize { get; set; }

        [DataMember]
        public string QueueName { get; set; }

        /// <summary>
        /// Holds exception text as a plain string rather than an Exception object, so it serializes
        /// as simple text.
        /// </summary>
        [DataMember]
        public string Exception { get; set; }
    }
}
