using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Asks for the bookings of an order, with costs in the given currency.
    /// </summary>
    [DataContract]
    public class BookingsRequestInfo
    {
        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public string CostsCurrencyCode { get; set; }
    }
}
