/*
 * Holds the single order object ID that answers a repair order request.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder
{
    [DataContract]
    public class RepairOrderResponse
    {
        [DataMember]
        public Guid OrderObjectId { get; set; }
    }
}
