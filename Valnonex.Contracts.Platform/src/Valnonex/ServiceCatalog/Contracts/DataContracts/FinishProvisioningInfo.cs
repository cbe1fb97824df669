using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Ends the provisioning of a booking, successfully or as failed.
    /// </summary>
    [DataContract]
    public class FinishProvisioningInfo
    {
        [DataMember]
        public Guid BookingObjectId { get; set; }

        [DataMember]
        public bool Successfully { get; set; }
    }
}
