using System;
using System.Linq;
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

        /// <summary>
        /// The item's (first) technical target; setting it makes it the item's only target.
        /// </summary>
        public Guid TargetId
        {
            get { return TargetData == null ? Guid.Empty : TargetData.Select(t => t.TechnicalTargetID).FirstOrDefault(id => id != Guid.Empty); }
            set { TargetData = value == Guid.Empty ? new CatalogServiceTargetData[0] : new[] { new CatalogServiceTargetData { TechnicalTargetID = value } }; }
        }

        /// <summary>
        /// The object of the item's (first) filled service form; setting it makes it the item's only
        /// form (a simple service form, whose form ID is its object ID).
        /// </summary>
        public Guid FormObjectId
        {
            get { return FormData == null || FormData.Length == 0 ? Guid.Empty : FormData[0].FormObjectID; }
            set { FormData = value == Guid.Empty ? new CatalogServiceFormData[0] : new[] { new CatalogServiceFormData { FormObjectID = value, FormID = value } }; }
        }

        public Guid FormId
        {
            get { return FormData == null || FormData.Length == 0 ? Guid.Empty : FormData[0].FormID; }
        }

        public ShoppingCartItemInfo()
        {
        }

        public ShoppingCartItemInfo(Guid serviceId)
        {
            ServiceId = serviceId;
        }
    }
}
