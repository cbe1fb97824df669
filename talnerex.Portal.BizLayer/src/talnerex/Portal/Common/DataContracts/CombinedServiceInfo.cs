using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// A combined service (bundle, configuration group or service set) or one of its parts, loaded as
    /// a tree: the parts (ChildElements), the parent, the place in the parent's groups, how the
    /// parts are priced and installed, and the total costs of the mandatory parts.
    /// </summary>
    [DataContract]
    public class CombinedServiceInfo : ServiceInfo
    {
        /// <summary>
        /// The kind of this part (ServiceInfo.ServiceType is the numeric service type); sent as
        /// "CombinedType", since JSON has no room for two members of one name.
        /// </summary>
        [DataMember(Name = "CombinedType")]
        public new CombinedServiceType ServiceType { get; set; }

        [DataMember]
        public string ServiceFullName { get; set; }

        [DataMember]
        public int NestingLevel { get; set; }

        /// <summary>
        /// The booking this part stands for when the tree is built from the bookings of an order.
        /// </summary>
        [DataMember]
        public Guid BookingObjectId { get; set; }

        [IgnoreDataMember]
        public CombinedServiceInfo ParentService { get; set; }

        [DataMember]
        public List<CombinedServiceInfo> ChildElements { get; set; }

        [DataMember]
        public Guid ServiceGroupId { get; set; }

        [DataMember]
        public int Group { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public int GroupPosition { get; set; }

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
        public bool OrderIsMandatory { get; set; }

        [DataMember]
        public bool AllowChangeQuantity { get; set; }

        [DataMember]
        public bool ConsiderCatalogAudience { get; set; }

        [DataMember]
        public ServiceInstallationInfo InstallationInfo { get; set; }

        [DataMember]
        public ServiceInstallationInfo UninstallationInfo { get; set; }

        [DataMember]
        public Valnonex.ServiceCatalog.Contracts.DataContracts.OrderCostsInfo TotalCosts { get; set; }

        public CombinedServiceInfo()
        {
            ChildElements = new List<CombinedServiceInfo>();
        }

        public CombinedServiceInfo(ServiceInfo service) : this()
        {
            Initialize(service);
        }
    }
}
