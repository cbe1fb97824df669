using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A shopping cart item (ID) and the name of its service, as reported for removed items.
    /// </summary>
    [DataContract]
    public class ShoppingCartItemDescriptor
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string ServiceName { get; set; }
    }
}
