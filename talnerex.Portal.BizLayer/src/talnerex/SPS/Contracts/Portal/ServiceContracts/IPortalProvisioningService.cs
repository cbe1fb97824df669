using System;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// Provisioning of service bookings as the portal's wizards drive it by hand.
    /// </summary>
    public interface IPortalProvisioningService
    {
        /// <summary>
        /// Sets the provisioning state of the booking (fragment id) without further checks.
        /// </summary>
        void SetBookingProvisioningState(Guid bookingId, BookingProvisioningStatus state);
    }
}
