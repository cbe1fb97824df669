using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// New currency (fragment ID) of a catalog; ReCalculateAmount converts the item prices by the
    /// exchange rate instead of only relabelling them.
    /// </summary>
    [DataContract]
    public class UpdateCatalogInfo
    {
        [DataMember]
        public Guid Currency { get; set; }

        [DataMember]
        public Guid PortfolioFragmentId { get; set; }

        [DataMember]
        public Guid PortfolioObjectId { get; set; }

        [DataMember]
        public bool ReCalculateAmount { get; set; }
    }
}
