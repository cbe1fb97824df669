using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.Serialization;
using Valnonex.Contracts.ServiceManagement.DataContracts;

namespace Valnonex.Email.Contracts.DataContracts
{
    /// <summary>
    /// An e-mail to send from a stored e-mail descriptor: the descriptor fills its subject and body
    /// from the parameters; recipients are users, roles and plain addresses per kind.
    /// </summary>
    [DataContract]
    public class EmailDescriptorSendInfo
    {
        [DataMember]
        public Guid DescriptorId { get; set; }

        [DataMember]
        public string From { get; set; }

        [DataMember]
        public EmailReceptionKindInfo To { get; set; }

        [DataMember]
        public EmailReceptionKindInfo CC { get; set; }

        [DataMember]
        public EmailReceptionKindInfo BCC { get; set; }

        [DataMember]
        public Guid Signature { get; set; }

        [DataMember]
        public MailPriority Priority { get; set; }

        [DataMember]
        public Dictionary<string, object> Parameters { get; set; }

        [DataMember]
        public Guid[] FileIds { get; set; }

        [DataMember]
        public bool SkipSplitting { get; set; }
    }
}
