using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// The bookings of an order and what installing them costs.
    /// </summary>
    [DataContract]
    public class BookingsResponseInfo
    {
        [DataMember]
        public ServiceBookingInfo[] Bookings { get; set; }

        [DataMember]
        public OrderCostsInfo InstallCosts { get; set; }
    }
}
