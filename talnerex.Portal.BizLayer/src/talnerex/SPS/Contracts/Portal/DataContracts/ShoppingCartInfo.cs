using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The shopping cart of a requestor: its object, the order form, the items (top level, children
    /// under their parents) and what they cost.
    /// </summary>
    [DataContract]
    public class ShoppingCartInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public Guid Requestor { get; set; }

        [DataMember]
        public Guid OrderForm { get; set; }

        [DataMember]
        public ShoppingCartItemInfoDetails[] Items { get; set; }

        [DataMember]
        public Valnonex.ServiceCatalog.Contracts.DataContracts.OrderCostsInfo Costs { get; set; }
    }
}
