using System.Runtime.Serialization;
using ServiceBookingInfo = talnerex.SPS.Contracts.Portal.DataContracts.ServiceBookingInfo;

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

        [DataMember]
        public OrderCostsInfo UninstallCosts { get; set; }

        [DataMember]
        public OrderCostsInfo RepairCosts { get; set; }

        [DataMember]
        public OrderCostsInfo RebookCosts { get; set; }

        /// <summary>
        /// Count of all bookings the request matches (the page holds at most PageSize of them).
        /// </summary>
        [DataMember]
        public int TotalCount { get; set; }
    }
}
