using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Query for a user's orders (or the orders the user decides on): Guid.Empty as UserId means
    /// the current user; Filter is an extra ASQL condition; paging and sort as in the order grids.
    /// </summary>
    [DataContract]
    public class OrdersRequestInfo
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string Filter { get; set; }

        [DataMember]
        public bool DecideAllowed { get; set; }

        [DataMember]
        public bool OnlyServicesRelatedToDecider { get; set; }

        [DataMember]
        public bool SkipRequestorFilter { get; set; }

        [DataMember]
        public string TotalCostsCurrencyCode { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public string OrderBy { get; set; }

        [DataMember]
        public bool MinimalResultSet { get; set; }
    }
}
