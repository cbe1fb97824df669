using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// An email sent by the service desk: subject, HTML body, reply body, sender and recipients.
    /// </summary>
    [DataContract]
    public class EmailInfo
    {
        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string MessageHTML { get; set; }

        [DataMember]
        public string ReplyMessage { get; set; }

        [DataMember]
        public string SendersEmailAddress { get; set; }

        [DataMember]
        public List<EmailRecipientInfo> EmailRecipients { get; set; }

        [DataMember]
        public Guid[] Attachments { get; set; }

        [DataMember]
        public Guid? SignatureId { get; set; }

        [DataMember]
        public bool SkipSplitting { get; set; }
    }
}
