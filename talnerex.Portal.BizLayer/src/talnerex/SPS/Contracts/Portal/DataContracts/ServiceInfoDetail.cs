using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A service with what its details page shows besides the service itself: the parts of a
    /// combined service, related services and activities, delivery time, available units and the
    /// total costs.
    /// </summary>
    [DataContract]
    public class ServiceInfoDetail : ServiceInfo
    {
        [DataMember]
        public CombinedServiceElementInfo[] ChildServices { get; set; }

        [DataMember]
        public bool AvailabeToUser { get; set; }

        [DataMember]
        public int AvailableUnits { get; set; }

        [DataMember]
        public string DeliveryTime { get; set; }

        [DataMember]
        public ServiceInfo[] RelatedServices { get; set; }

        [DataMember]
        public ServiceInfo[] RelatedServiceBundles { get; set; }

        [DataMember]
        public ServiceInfo[] RelatedServiceGroups { get; set; }

        [DataMember]
        public ServiceInfo[] RelatedServiceSets { get; set; }

        [DataMember]
        public Guid[] RelatedActivitiesId { get; set; }

        [DataMember]
        public Valnonex.ServiceCatalog.Contracts.DataContracts.OrderCostsInfo TotalCosts { get; set; }

        /// <summary>
        /// Set by the portal on the details it has loaded for its own pages; not sent.
        /// </summary>
        [IgnoreDataMember]
        public bool IsPortal { get; set; }

        public ServiceInfoDetail()
        {
        }

        public ServiceInfoDetail(ServiceInfo service)
        {
            Initialize(service);
        }
    }
}
