using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Request for the targets (computers, accounts, mobile devices) a user may order a service
    /// for on behalf of the order recipient; Guid.Empty as CurrentUser means the interactive user.
    /// </summary>
    [DataContract]
    public class RequestTargetInfo
    {
        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public Guid TopParentServiceId { get; set; }

        [DataMember]
        public Guid CurrentUser { get; set; }

        [DataMember]
        public Guid OrderRecipient { get; set; }

        [DataMember]
        public bool IngoreAudienceSettings { get; set; }

        [DataMember]
        public ServiceTargetType TargetType { get; set; }
    }
}
