using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The pricing of an order before it is placed: its lines, the number of services and the total
    /// price in the recipient's currency.
    /// </summary>
    [DataContract]
    public class OrderPricingDetails : ICloneable
    {
        [DataMember]
        public ServicePricingDetails[] ServiceDetails { get; set; }

        [DataMember]
        public int ServiceCount { get; set; }

        [DataMember]
        public decimal TotalPrice { get; set; }

        [DataMember]
        public string Currency { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public Guid CurrencyId { get; set; }

        /// <summary>
        /// A copy whose lines are copies too, so a caller may change them without touching this
        /// one.
        /// </summary>
        public object Clone()
        {
            var copy = (OrderPricingDetails)MemberwiseClone();
            if (ServiceDetails != null)
            {
                copy.ServiceDetails = Array.ConvertAll(ServiceDetails, d => d == null ? null : d.Copy());
            }
            return copy;
        }
    }
}
