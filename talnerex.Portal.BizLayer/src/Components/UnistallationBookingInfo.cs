using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// The uninstallation bookings prepared for installed bookings, by installed booking ID, and
    /// whether any of them needs an approval.
    /// </summary>
    internal class UnistallationBookingInfo
    {
        public Dictionary<Guid, ServiceBookingInfo> BookingInfos { get; } = new Dictionary<Guid, ServiceBookingInfo>();

        public bool RunApproval { get; set; }
    }
}
