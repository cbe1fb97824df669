using System.Runtime.Serialization;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// One page of orders and the count of all orders the request matches. (Stands beside the
    /// portal order contract it returns.)
    /// </summary>
    [DataContract]
    public class OrdersResponseInfo
    {
        [DataMember]
        public OrderDetailsInfo[] Orders { get; set; }

        [DataMember]
        public int TotalCount { get; set; }
    }
}
