using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// Detection and creation of missing service bookings (demand detection); implemented by
    /// DetectDemandService and the booking service engine worker.
    /// </summary>
    public interface IServiceBooking
    {
        MissingBookingInfo[] ManuallyDetectMissingBookingsForService(Guid serviceId);
        Guid[] CreateMissingBookings(MissingBookingInfo[] missingBookings);
        IEnumerable<Guid> CreateEnumerableMissingBookings(MissingBookingInfo[] missingBookings);
        void CreateMissingBookingsManually(MissingBookingInfo[] missingBookings);
    }
}
