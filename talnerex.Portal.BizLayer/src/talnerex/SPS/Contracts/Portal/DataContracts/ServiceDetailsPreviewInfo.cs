using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Service details as one audience member (user, role, location or organization unit; the
    /// others Guid.Empty) would see them.
    /// </summary>
    [DataContract]
    public class ServiceDetailsPreviewInfo
    {
        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public Guid RoleId { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public Guid OrgUnitId { get; set; }
    }
}
