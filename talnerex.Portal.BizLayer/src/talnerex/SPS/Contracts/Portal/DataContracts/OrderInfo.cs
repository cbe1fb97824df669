using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The header of an order being placed: requestor and recipient (Guid.Empty: the current
    /// user), cost center, catalog, order form, reason, delivery (to a user and location, or to an
    /// address), the shopping cart it comes from and the ticket it is handled for.
    /// </summary>
    [DataContract]
    [KnownType(typeof(UninstallOrderInfo))]
    public class OrderInfo
    {
        [DataMember]
        public Guid RequestorID { get; set; }

        [DataMember]
        public Guid RecipientID { get; set; }

        [DataMember]
        public bool RequestorIsCostCenterDecider { get; set; }

        [DataMember]
        public Guid CostCenterID { get; set; }

        [DataMember]
        public Guid CatalogId { get; set; }

        [DataMember]
        public Guid OrderFormID { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public Guid DeliveryUserID { get; set; }

        [DataMember]
        public Guid DeliveryLocationID { get; set; }

        [DataMember]
        public bool IsDeliveryToAddress { get; set; }

        [DataMember]
        public string DeliveryStreet { get; set; }

        [DataMember]
        public string DeliveryZIP { get; set; }

        [DataMember]
        public string DeliveryCity { get; set; }

        [DataMember]
        public int DeliveryCountry { get; set; }

        [DataMember]
        public Guid ShoppingCartObjectId { get; set; }

        [DataMember]
        public HandlingTicketInfo HandlingTicket { get; set; }
    }
}
