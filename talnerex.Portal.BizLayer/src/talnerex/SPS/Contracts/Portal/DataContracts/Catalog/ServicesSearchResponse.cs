using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// One page of found services, whether a next page exists, the count of all found services and
    /// the catalogs the search was allowed to use.
    /// </summary>
    [DataContract]
    public class ServicesSearchResponse
    {
        [DataMember]
        public ServiceData[] Services { get; set; }

        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public bool NextPageExists { get; set; }

        [DataMember]
        public Guid[] AllowedCatalogs { get; set; }
    }
}
