using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A shopping cart item as the cart shows it: the loaded service with its adjusted price, the
    /// child items, the pricing inside a combined service and what the user may change.
    /// </summary>
    [DataContract]
    public class ShoppingCartItemInfoDetails : ShoppingCartItemInfo
    {
        [DataMember]
        public ServiceInfo Service { get; set; }

        [DataMember]
        public ShoppingCartItemInfoDetails[] Items { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public string PaymentDisplayString { get; set; }

        [DataMember]
        public bool IsAdditionalService { get; set; }

        [DataMember]
        public bool RemoveAllowed { get; set; }

        [DataMember]
        public bool ChangeOrderAmountAllowed { get; set; }

        [DataMember]
        public int CombinedServicePriceType { get; set; }

        [DataMember]
        public string CombinedServicePriceTypeString { get; set; }

        [DataMember]
        public decimal CombinedServiceAdditionalCharge { get; set; }

        [DataMember]
        public bool CombinedServiceAllowChangeQuantity { get; set; }

        [DataMember]
        public ServiceBookingInfo ServiceBooking { get; set; }

        public ShoppingCartItemInfoDetails()
        {
        }

        public ShoppingCartItemInfoDetails(Guid serviceId) : base(serviceId)
        {
        }
    }
}
