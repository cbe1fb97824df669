using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// Which catalog (object ID) to copy, whether its audience restrictions go with it, and the
    /// currency (fragment ID) and price handling of the copy.
    /// </summary>
    [DataContract]
    public class CopyCatalogInfo
    {
        [DataMember]
        public Guid PortfolioObjectId { get; set; }

        [DataMember]
        public bool CopyAudienceRestrictions { get; set; }

        [DataMember]
        public CustomPriceCopyMode CustomPriceCopyMode { get; set; }

        [DataMember]
        public Guid Currency { get; set; }
    }
}
