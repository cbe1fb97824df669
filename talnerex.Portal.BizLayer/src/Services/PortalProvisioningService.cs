/*
 * Lets callers of IPortalProvisioningService set a booking's provisioning status by passing each
 * call unchanged to ProvisioningStateHelper; the class holds no state of its own.
 */
using System;
using talnerex.Portal.BizLayer.Provisioning;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;

namespace talnerex.Portal.BizLayer.Services
{
    /// <summary>
    /// Portal provisioning service over ProvisioningStateHelper.
    /// </summary>
    public class PortalProvisioningService : IPortalProvisioningService
    {
        public void SetBookingProvisioningState(Guid bookingId, BookingProvisioningStatus state)
        {
            ProvisioningStateHelper.SetBookingProvisioningState(bookingId, state);
        }
    }
}
