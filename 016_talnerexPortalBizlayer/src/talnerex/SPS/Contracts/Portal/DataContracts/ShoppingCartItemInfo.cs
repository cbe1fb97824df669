using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// One item of a shopping cart as clients add it: the service, amount, parent item (for the parts
    /// of a combined service), targets and forms per recipient.
    /// </summary>
    [DataContract]
    public class ShoppingCartItemInfo
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public int Amount { get; set; }

        [DataMember]
        public Guid ParentItem { get; set; }

        [DataMember]
        public Guid ParentServiceId { get; set; }

        [DataMember]
        public Guid ServiceElementId { get; set; }

        [DataMember]
        public Guid TargetServiceId { get; set; }

        [DataMember]
        public bool IsCombinedService { get; set; }

        [DataMember]
        public bool AddedAsRequired { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public CatalogServiceTargetData[] TargetData { get; set; }

        [DataMember]
        public CatalogServiceFormData[] FormData { get; set; }

        public ShoppingCartItemInfo()
        {
        }

        public ShoppingCartItemInfo(Guid serviceId)
        {
            ServiceId = serviceId;
        }
    }
}
