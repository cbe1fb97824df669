using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Catalog preview for one audience member (user, role, location or organization unit; the
    /// others Guid.Empty), one page of services.
    /// </summary>
    [DataContract]
    public class ServicesPreviewInfo
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public Guid RoleId { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public Guid OrgUnitId { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }
    }
}
