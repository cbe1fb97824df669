using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Costs of a set of bookings.
    /// </summary>
    [DataContract]
    public class OrderCostsInfo
    {
        [DataMember]
        public decimal Total { get; set; }
    }
}
