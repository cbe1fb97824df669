/*
 * Service endpoint for detecting and creating missing bookings. Each method passes its arguments
 * unchanged to a static Components class: detection goes to DetectMissingBookings and every
 * creation variant goes to ServiceBooking. The results come back unchanged.
 */
using System;
using System.Collections.Generic;
using DetectMissingBookings = talnerex.Portal.BizLayer.Components.DetectDemand.DetectMissingBookings;
using talnerex.Portal.BizLayer.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;

namespace talnerex.Portal.BizLayer.Services
{
    public class DetectDemandService : IServiceBooking
    {

        public MissingBookingInfo[] ManuallyDetectMissingBookingsForService(Guid serviceId)
        {
            return DetectMissingBookings.ManuallyDetectMissingBookingsForService(serviceId);
        }

        public Guid[] CreateMissingBookings(MissingBookingInfo[] missingBookings)
        {
            return ServiceBooking.CreateMissingBookings(missingBookings);
        }

        public IEnumerable<Guid> CreateEnumerableMissingBookings(MissingBookingInfo[] missingBookings)
        {
            return ServiceBooking.CreateEnumerableMissingBookings(missingBookings);
        }

        /// <summary>
        /// Unlike the two creation methods above, which return the ids they produce, this variant
        /// returns nothing to the caller.
        /// </summary>
        public void CreateMissingBookingsManually(MissingBookingInfo[] missingBookings)
        {
            ServiceBooking.CreateMissingBookingsManually(missingBookings);
        }

    }
}
