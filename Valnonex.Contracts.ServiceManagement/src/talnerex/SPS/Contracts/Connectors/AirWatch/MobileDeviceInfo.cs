using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Connectors.AirWatch
{
    /// <summary>
    /// The mobile device asset of an incident: ID is the device id in the MDM system (-1 when
    /// unknown), LocationID its provisioning location, OSName lower-cased.
    /// </summary>
    [DataContract]
    public class MobileDeviceInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Guid ObjectID { get; set; }

        [DataMember]
        public Guid LocationID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string OSName { get; set; }
    }
}
