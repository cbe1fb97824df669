using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A part of a combined service as the catalog shows it: the service with its place in the
    /// combined service (group, position, price type inside the set) and its own parts.
    /// </summary>
    [DataContract]
    public class CombinedServiceElementInfo : ServiceInfoDetail
    {
        [DataMember]
        public Guid ParentServiceId { get; set; }

        [DataMember]
        public Guid ServiceGroupId { get; set; }

        [DataMember]
        public int Group { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public int PositionInGroup { get; set; }

        [DataMember]
        public bool Hidden { get; set; }

        [DataMember]
        public bool IsAlternativeSet { get; set; }

        [DataMember]
        public bool UseDropdownToSelectOptions { get; set; }

        [DataMember]
        public bool CollapsedByDefault { get; set; }

        [DataMember]
        public bool IsPreselected { get; set; }

        [DataMember]
        public bool AllowChangeQuantity { get; set; }
    }
}
