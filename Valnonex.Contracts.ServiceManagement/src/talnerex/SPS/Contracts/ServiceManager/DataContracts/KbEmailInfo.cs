using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Email proposing a KB article (KbObjId). With AddLinkToPortal the sender fills KbUrl with
    /// the article's portal link.
    /// </summary>
    [DataContract]
    public class KbEmailInfo : EmailInfo
    {
        [DataMember]
        public Guid KbObjId { get; set; }

        [DataMember]
        public bool AddLinkToPortal { get; set; }

        [DataMember]
        public string KbUrl { get; set; }
    }
}
