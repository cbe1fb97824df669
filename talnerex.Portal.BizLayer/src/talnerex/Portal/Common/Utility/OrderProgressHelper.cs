using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.Common.Utility
{
    /// <summary>
    /// Helpers for the progress and delivery times of orders.
    /// </summary>
    public static class OrderProgressHelper
    {
        /// <summary>
        /// The period of a delivery time given as amount and unit (e.g. 3 Days). A time that is
        /// not positive, or a unit that is not set, gives a zero span (no delivery time).
        /// </summary>
        public static TimeSpan GetDeliveryTime(int time, SLATimeUnit timeUnit)
        {
            if (time <= 0)
            {
                return TimeSpan.Zero;
            }
            switch (timeUnit)
            {
                case SLATimeUnit.Minutes:
                    return TimeSpan.FromMinutes(time);
                case SLATimeUnit.Hours:
                    return TimeSpan.FromHours(time);
                case SLATimeUnit.Days:
                    return TimeSpan.FromDays(time);
                default:
                    return TimeSpan.Zero;
            }
        }
    }
}
