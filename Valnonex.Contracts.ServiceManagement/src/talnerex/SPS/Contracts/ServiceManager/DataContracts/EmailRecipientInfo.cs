using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// One recipient: a user, role, supplier or contact (ObjectId of type TypeId), or a plain
    /// address, which wins when set.
    /// </summary>
    [DataContract]
    public class EmailRecipientInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public ReceptionKind ReceptionKind { get; set; }
    }
}
