using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal
{
    /// <summary>
    /// Moves bookings to a new cost center and user: uninstall orders for the old and install
    /// orders for the new assignment, each approved up front when its flag is set.
    /// </summary>
    [DataContract]
    public class AdjustmentOrderInfo
    {
        [DataMember]
        public Guid[] Bookings { get; set; }

        [DataMember]
        public Guid NewCostCenterId { get; set; }

        [DataMember]
        public Guid NewUserId { get; set; }

        [DataMember]
        public bool ApproveInstallBookings { get; set; }

        [DataMember]
        public bool ApproveUninstallBookings { get; set; }

        [DataMember]
        public bool UseUninstallWithoutApproval { get; set; }

        [DataMember]
        public string Comments { get; set; }
    }
}
