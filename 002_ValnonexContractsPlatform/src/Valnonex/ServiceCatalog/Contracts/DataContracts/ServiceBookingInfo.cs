using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// One booking of an order.
    /// </summary>
    [DataContract]
    public class ServiceBookingInfo
    {
        [DataMember]
        public string ServiceName { get; set; }
    }
}
