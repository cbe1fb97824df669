/*
 * Serializable email template: subject, message body and sender's email address, all plain
 * strings.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class EmailTemplateInfo
    {
        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string SendersEmailAddress { get; set; }
    }
}
