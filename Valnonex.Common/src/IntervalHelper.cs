using System;

namespace Valnonex.Common
{
    public static class IntervalHelper
    {
        /// <summary>
        /// From JavaScript interval, rounded up. E.g: 6:58 => 7:00, defaultInterval = 10 min
        /// </summary>
        /// <param name="defaultInterval">Interval definition (in min)</param>
        /// <param name="utcDate">Helper for unit tests - fails to provide in production code</param>
        /// <param name="roundUp">Toggles rounding method from rounding up to rounding down</param>
        /// <returns></returns>
        public static int GetInterval(int defaultInterval, DateTime? utcDate = null, bool roundUp = true)
        {
            var timeOfDay = utcDate?.TimeOfDay ?? DateTime.UtcNow.TimeOfDay;

            // Minutes since midnight. Leftover seconds count as a started minute only when
            // rounding up. At 6:58:30 with interval 10 this is 419, rounded up to 420 (7:00), or
            // 418, rounded down to 410.
            var currentIntervalMin = timeOfDay.Hours * 60 + timeOfDay.Minutes;

            if (roundUp && timeOfDay.Seconds > 0)
                currentIntervalMin++;

            // Near midnight rounding up can give 1440, which GetDate maps to midnight of the next
            // day. An interval of 0 throws DivideByZeroException.
            return roundUp
                    ? RoundUp(currentIntervalMin, defaultInterval)
                    : RoundDown(currentIntervalMin, defaultInterval);
        }

        public static int RoundUp(int toRound, int interval)
        {
            return toRound % interval == 0 
                ? toRound 
                : interval - (toRound % interval) + toRound;
        }

        public static int RoundDown(int toRound, int interval)
        {
            return toRound - (toRound % interval);
        }

        /// <summary>
        /// From JavaScript interval, Converts interval definition from current/given day to DateTime
        /// </summary>
        /// <param name="intervalMin">Desired interval minutes int</param>
        /// <param name="utcDate">Helper for unit tests - fails to provide in production code</param>
        /// <returns></returns>
        public static DateTime GetDate(int intervalMin, DateTime? utcDate = null)
        {
            var result = utcDate ?? DateTime.UtcNow;
            // Drops the time of day, keeping the date and its Kind, before adding the minutes.
            result = result.Date;
            return result.AddMinutes(intervalMin);
        }
    }
}
