using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A catalog (portfolio) as services, bookings and users see it: fragment ID, object ID as
    /// text, name, ranking (-1: none), currency, and whether the service's price in it is a
    /// custom price.
    /// </summary>
    [DataContract]
    public class CatalogInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string CatalogID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Ranking { get; set; }

        [DataMember]
        public Guid CurrencyID { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        [DataMember]
        public bool IsCustomPrice { get; set; }
    }
}
