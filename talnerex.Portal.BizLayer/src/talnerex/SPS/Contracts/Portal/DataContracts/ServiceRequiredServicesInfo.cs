using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A service with the services it requires (all levels, flattened under the top service).
    /// </summary>
    [DataContract]
    public class ServiceRequiredServicesInfo
    {
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public ServiceInfo[] RequiredServices { get; set; }
    }
}
