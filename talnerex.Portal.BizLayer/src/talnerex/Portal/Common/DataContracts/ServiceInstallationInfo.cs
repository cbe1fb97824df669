using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// How installing (or uninstalling) a combined service is charged: the charge type, the additional
    /// charge and the additional service with its amount.
    /// </summary>
    [DataContract]
    public class ServiceInstallationInfo
    {
        [DataMember]
        public InstallationCharge ChargeType { get; set; }

        [DataMember]
        public decimal AdditionalCharge { get; set; }

        [DataMember]
        public ServiceInfoDetail AdditionalService { get; set; }

        [DataMember]
        public int AdditionalServiceCount { get; set; }
    }
}
