using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// How the demand (missing bookings) of a service is detected: the service, its provisioning
    /// process, change template and group, the ASQL statements of a custom detection rule, and how
    /// detected bookings are accounted and which cost center they get.
    /// </summary>
    [DataContract]
    public class DemandDetectionExpressionSettings
    {
        [DataMember]
        public Guid ServiceID { get; set; }

        [DataMember]
        public Guid ProvisioningProcessID { get; set; }

        [DataMember]
        public Guid ChangeTemplateID { get; set; }

        [DataMember]
        public Guid GroupID { get; set; }

        [DataMember]
        public string AsqlFilterStatement { get; set; }

        [DataMember]
        public string AsqlInstanceStatement { get; set; }

        [DataMember]
        public string AsqlTargetStatement { get; set; }

        [DataMember]
        public string AsqlBookingConsumerStatement { get; set; }

        [DataMember]
        public string AsqlCustomPriceStatement { get; set; }

        [DataMember]
        public string AsqlCustomCommentStatement { get; set; }

        [DataMember]
        public BookingAccountingStatus AccountingStatus { get; set; }

        [DataMember]
        public ServiceApplyCostCenterFrom ApplyCostCenterFrom { get; set; }
    }
}
