using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Request for the total costs of a combined service (or of a part of it inside its parent): the
    /// services and groups to count, the catalog, the recipients and the currency.
    /// </summary>
    [DataContract]
    public class GetCombinedServiceCostsInfo
    {
        [DataMember]
        public Guid CombinedServiceId { get; set; }

        [DataMember]
        public CombinedServiceType CombinedServiceType { get; set; }

        [DataMember]
        public Guid CombinedParentServiceId { get; set; }

        [DataMember]
        public Guid ServiceParentGroupId { get; set; }

        [DataMember]
        public Guid[] ServiceIds { get; set; }

        [DataMember]
        public Guid[] ServiceGroupIds { get; set; }

        [DataMember]
        public Guid CatalogId { get; set; }

        [DataMember]
        public Guid OrderRecipientId { get; set; }

        [DataMember]
        public Guid[] OrderRecipientIDs { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }
    }
}
