/*
 * Minute-of-day helpers for the calendar code. Times are ints counted from midnight, and a working
 * period runs from its start up to but not including its end, unless the end is allowed
 * explicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    ///     Extensions methods for working time calculations
    /// </summary>
    internal static class DateTimeExtensions
    {
        private const int _dayMaxMinutes = 24 * 60;

        #region clean-up methods

        /// <summary>
        ///     Trims all unnecessary parts of the date, leaving only what needed for the calendar
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime Normalize(this DateTime time)
        {
            // we fix seconds and milliseconds, rounding up so the calc code does not rely on milliseconds
            return time.Second == 0 && time.Millisecond == 0 ? time : new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, 0, time.Kind).AddMinutes(1);
        }

        #endregion

        /// <summary>
        /// Seconds and milliseconds are dropped, so 13:05:59 gives 785.
        /// </summary>
        public static int GetDayTime(this DateTime date) => (date.Hour * 60) + date.Minute;

        public static DateTime WithDayTime(this DateTime date, int dayTime)
        {
            // Accepts 0 through 1440. A value of 1440, as from a period ending at 24:00, becomes
            // midnight of the next day, and anything else throws.
            return dayTime >= 0 && dayTime < _dayMaxMinutes
                ? new DateTime(date.Year, date.Month, date.Day, dayTime / 60, dayTime % 60, 0, date.Kind)
                : dayTime == _dayMaxMinutes ? new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, date.Kind).AddDays(1) : throw new ArgumentOutOfRangeException(nameof(dayTime), "Day time must be between 0 and 1440 (including borders).");
        }

        /// <summary>
        /// With includeEnding, a time equal to the end still counts; GetNextWorkingTime uses this
        /// when allowEnd is set.
        /// </summary>
        public static bool IsInPeriod(this DateTime date, WorkingPeriod period, bool includeEnding = false)
        {
            var time = date.GetDayTime();
            return time >= period.StartTime && (time < period.EndTime || (includeEnding && time == period.EndTime));
        }

        /// <summary>
        /// A null list means no working time.
        /// </summary>
        public static bool IsWorkingTime(this DateTime date, IReadOnlyList<WorkingPeriod> periods, bool includeEnding = false) => periods?.Any(period => date.IsInPeriod(period, includeEnding)) ?? false;

        /// <summary>
        /// A reversed or zero-length period counts as 0 minutes.
        /// </summary>
        public static int GetMinutes(this WorkingPeriod period) => period.EndTime > period.StartTime ? period.EndTime - period.StartTime : 0;

        public static bool IsEmpty(this WorkingPeriod period) => period.GetMinutes() == 0;

        /// <summary>
        /// For example, 125 gives "02h:05m".
        /// </summary>
        public static string FormatMinutes(this int time) => $"{time / 60:D2}h:{time % 60:D2}m";
    }
}
