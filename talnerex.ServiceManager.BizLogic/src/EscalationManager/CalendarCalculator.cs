/*
 * Does working-time arithmetic for escalation: it moves a point in time to working time, counts
 * the working minutes between two points, and adds or subtracts working minutes or days. Each
 * day's working periods, in minutes from midnight, come from GetDayWorkingHours, and a holiday
 * yields none. Multi-day operations walk the calendar one day at a time, using each day's
 * remaining or passed minutes, and AddDayWorkingMinutes then places the result within the final
 * day. The searches for working time and the add and subtract loops stop after _maxAttemptCount
 * days with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Valnonex.Common;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    ///     The working time calculator.
    /// </summary>
    internal sealed class CalendarCalculator
    {
        /// <summary>
        /// Day limit for the loops that search forward or backward for working time, so a schedule
        /// without any working time ends in an exception instead of looping on.
        /// </summary>
        private const int _maxAttemptCount = 10000;

        private readonly ILog _logger;

        /// <summary>
        /// May be null, and then no day is a holiday.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICountryHolidays _countryHolidays;

        /// <summary>
        /// GetDayWorkingHours calls this without a null check, so it must be set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WeekWorkingHours _workingHours;

        public CalendarCalculator(ICountryHolidays countryHolidays, WeekWorkingHours workingHours)
        {
            _countryHolidays = countryHolidays;
            _workingHours = workingHours;
            _logger = LogFactory.GetLog(typeof(CalendarCalculator));
        }

        /// <summary>
        /// Null on a holiday, otherwise the hours given for that date; callers treat null and empty
        /// alike. GetNextWorkingTime and AddDayWorkingMinutes take the list order as time order.
        /// </summary>
        public IReadOnlyList<WorkingPeriod> GetDayWorkingHours(DateTime dt) => _countryHolidays != null && _countryHolidays.IsHoliday(dt) ? null : _workingHours.GetWorkingHoursForDay(dt);

        /// <summary>
        ///     The get next working time.
        /// </summary>
        /// <param name="date">
        ///     The date.
        /// </param>
        /// <param name="allowEnd">
        ///     The allow end.
        /// </param>
        /// <returns>
        ///     The <see cref="DateTime" />.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        public DateTime GetNextWorkingTime(DateTime date, bool allowEnd = false)
        {
            // Rounds a partial minute up, so 10:15:30 becomes 10:16 and the result is never
            // earlier than the input.
            var normalized = date.Normalize();
            var dayHours = GetDayWorkingHours(normalized);

            // If working period already - no need to move
            if (normalized.IsWorkingTime(dayHours, allowEnd))
            {
                return normalized;
            }

            // find day period
            var time = normalized.GetDayTime();

            // Picks the first period that starts at or after the current minute; IsEmpty rejects
            // zero-length periods, including the default that FirstOrDefault yields when none
            // match. With 08:00-12:00 and 13:00-17:00, 12:30 (750) gives 13:00 the same day, while
            // 17:30 falls through to the search of later days.
            if (dayHours?.FirstOrDefault(dayOfHours => dayOfHours.StartTime >= time) is { } workingPeriod && !workingPeriod.IsEmpty())
            {
                return normalized.WithDayTime(workingPeriod.StartTime);
            }

            // seek the next working time
            normalized = normalized.Date;
            // From the day's midnight, each pass moves one day on; a holiday or day off gives no
            // periods and the search goes on, otherwise the start of the first period is returned.
            var counter = 0;
            WorkingPeriod? firstWorkingHour;

            do
            {
                normalized = normalized.AddDays(1);
                var periods = GetDayWorkingHours(normalized);
                firstWorkingHour = periods?.Count > 0 ? periods[0] : null;
                counter++;
            }
            while (!firstWorkingHour.HasValue && counter < _maxAttemptCount);

            if (!firstWorkingHour.HasValue)
            {
                throw new NotSupportedException(string.Format("Escalation Manager, GetNextWorkingTime: No working hours found for the date (profile) {0:g}.", date));
            }

            return normalized.WithDayTime(firstWorkingHour.Value.StartTime);
        }

        /// <summary>
        ///     The convert working days to minutes.
        /// </summary>
        /// <param name="date">
        ///     The date.
        /// </param>
        /// <param name="numDays">
        ///     The num days.
        /// </param>
        /// <returns>
        ///     The <see cref="int" />.
        /// </returns>
        public int ConvertWorkingDaysToMinutes(DateTime date, int numDays)
        {
            // Finds the point numDays working days ahead and counts the working minutes up to it.
            // With 08:00-12:00 and 13:00-17:00, one day from 10:00 reaches 10:00 of the next
            // working day, giving 360 + 120 = 480. Fewer than one day gives 0.
            var result = GetWorkingMinutesBetween(date, AddWorkingDays(date, numDays));
            _logger.Debug("CAL: Converted {0} working days to {1} ({2}) working minutes", numDays, result, result.FormatMinutes());
            return result;
        }

        /// <summary>
        ///     The get day passed working minutes.
        /// </summary>
        /// <param name="date">
        ///     The date.
        /// </param>
        /// <returns>
        ///     The <see cref="int" />.
        /// </returns>
        public int GetDayPassedWorkingMinutes(DateTime date)
        {
            // Adds every period that has ended plus the elapsed part of the current one; at 14:00
            // with 08:00-12:00 and 13:00-17:00 that is 240 + 60 = 300.
            var minutes = 0;
            var hours = GetDayWorkingHours(date);
            if (hours != null && hours.Count > 0)
            {
                var dayTime = date.GetDayTime();
                foreach (var period in hours)
                {
                    if (dayTime >= period.EndTime)
                    {
                        minutes += period.EndTime - period.StartTime;
                    }
                    else if (dayTime >= period.StartTime && dayTime < period.EndTime)
                    {
                        minutes += dayTime - period.StartTime;
                    }
                }
            }

            return minutes;
        }

        /// <summary>
        /// At midnight this is the day's whole working time, which the day-walking loops rely on.
        /// </summary>
        public int GetDayRemainingWorkingMinutes(DateTime date) => GetDayRemainingWorkingMinutes(GetDayWorkingHours(date), date.GetDayTime());

        /// <summary>
        ///     The get working minutes between.
        /// </summary>
        /// <param name="start">
        ///     The start.
        /// </param>
        /// <param name="end">
        ///     The end.
        /// </param>
        /// <returns>
        ///     The <see cref="int" />.
        /// </returns>
        public int GetWorkingMinutesBetween(DateTime start, DateTime end)
        {
            // An end at or before start yields 0, never a negative count.
            if (end <= start)
            {
                _logger.Warning($"CAL: {nameof(GetWorkingMinutesBetween)}: Start date {start:g} >= End date {end:g}; returning 0");
                return 0;
            }

            // Adds the rest of the start day and each later day's full time, then on the end day
            // removes what remains after end. Start 10:00 and end 14:00 the next day give 360 +
            // (480 - 180) = 660; within one day the result is remaining(start) minus
            // remaining(end). Seconds are ignored.
            var date = start.Date;
            var endDate = end.Date;
            var currentDay = this.GetDayRemainingWorkingMinutes(start);
            var result = 0;

            while (date < endDate)
            {
                result += currentDay;
                date = date.AddDays(1);
                currentDay = this.GetDayRemainingWorkingMinutes(date);
            }

            result += currentDay - this.GetDayRemainingWorkingMinutes(end);
            _logger.Debug($"CAL: {nameof(GetWorkingMinutesBetween)}: {end:g} - {start:g} = {result} w.min ({result.FormatMinutes()})");
            return result;
        }

        /// <summary>
        ///     The add working minutes.
        /// </summary>
        /// <param name="start">
        ///     The start.
        /// </param>
        /// <param name="minutes">
        ///     The minutes.
        /// </param>
        /// <returns>
        ///     The <see cref="DateTime" />.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        public DateTime AddWorkingMinutes(DateTime start, int minutes)
        {
            // Zero or negative minutes never move backwards; they only move to the next working
            // time.
            if (minutes <= 0)
            {
                _logger.Warning($"CAL: {nameof(AddWorkingMinutes)}: zero or negative minutes passed: {minutes}; jumping to next working time");
                return GetNextWorkingTime(start);
            }

            var date = start;
            var mins = minutes;
            // Consumes each day's remaining minutes while they are strictly fewer than what is
            // left, moving to the next midnight each time. An exact fit stays on that day and can
            // end on a period's end. For example, 16:00 + 120 uses the last 60 minutes of the day,
            // then 08:00 + 60 on the next working day gives 09:00.
            var currentDay = this.GetDayRemainingWorkingMinutes(date);
            var counter = 0;
            while (currentDay < mins)
            {
                mins -= currentDay;
                date = date.Date.AddDays(1);
                currentDay = this.GetDayRemainingWorkingMinutes(date);
                if (counter++ > _maxAttemptCount)
                {
                    throw new NotSupportedException($"CAL: {nameof(AddWorkingMinutes)}: Unable to calculate {start:g} + {minutes} w.min ({minutes.FormatMinutes()}) after {_maxAttemptCount} attempts.");
                }
            }

            date = AddDayWorkingMinutes(date, mins);
            _logger.Debug($"CAL: {nameof(AddWorkingMinutes)}: {start:g} + {minutes} w.min ({minutes.FormatMinutes()}) = {date:g}");
            return date;
        }

        /// <summary>
        ///     The subtract working minutes.
        /// </summary>
        /// <param name="end">
        ///     The end.
        /// </param>
        /// <param name="minutes">
        ///     The minutes.
        /// </param>
        /// <returns>
        ///     The <see cref="DateTime" />.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        public DateTime SubtractWorkingMinutes(DateTime end, int minutes)
        {
            // Zero or negative minutes return end as it is, whereas AddWorkingMinutes moves to
            // working time.
            if (minutes <= 0)
            {
                _logger.Warning($"CAL: {nameof(SubtractWorkingMinutes)}: zero or negative minutes passed: {minutes}; returning the same date");
                return end;
            }

            // Starts with the minutes already worked on end's day, then steps back one day at a
            // time, taking each day's full time. The final day is resolved forward from its
            // midnight, to where currentDay - mins minutes have passed. For example, 09:00 - 120
            // uses 60 that day, then 420 from the previous midnight, reaching 16:00.
            var currentDay = GetDayPassedWorkingMinutes(end);
            var mins = minutes;
            var result = end.Date;
            var counter = 0;
            while (currentDay < mins)
            {
                mins -= currentDay;
                result = result.AddDays(-1);
                currentDay = this.GetDayRemainingWorkingMinutes(result);
                if (counter++ > _maxAttemptCount)
                {
                    throw new NotSupportedException($"CAL: {nameof(SubtractWorkingMinutes)}: Unable to calculate {end:g} - {minutes} w.min ({minutes.FormatMinutes()}) after {_maxAttemptCount} attempts.");
                }
            }

            result = AddDayWorkingMinutes(result, currentDay - mins);
            _logger.Debug($"CAL: {nameof(SubtractWorkingMinutes)}: {end:g} - {minutes} w.min ({minutes.FormatMinutes()}) = {result:g}");
            return result;
        }

        /// <summary>
        ///     The add day working minutes.
        /// </summary>
        /// <param name="date">
        ///     The date.
        /// </param>
        /// <param name="minutes">
        ///     The minutes.
        /// </param>
        /// <returns>
        ///     The <see cref="DateTime" />.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        private DateTime AddDayWorkingMinutes(DateTime date, int minutes)
        {
            // Walks the periods in order from the time of day. A gap jumps to the next start, the
            // result falls in the first period where the rest fits (its end included), and
            // otherwise that period's remainder is used up. A result of 1440 becomes the next
            // midnight through WithDayTime.
            var periods = GetDayWorkingHours(date);
            var time = date.GetDayTime();
            var remainingMinutes = minutes;
            if (periods != null && periods.Count > 0)
            {
                foreach (var period in periods)
                {
                    if (time < period.StartTime)
                    {
                        time = period.StartTime;
                    }

                    if (time + remainingMinutes <= period.EndTime)
                    {
                        return date.WithDayTime(time + remainingMinutes);
                    }

                    if (time < period.EndTime)
                    {
                        remainingMinutes -= period.EndTime - time;
                        time = period.EndTime;
                    }
                }
            }

            // Reached when the day has no periods or less working time left than requested.
            throw new NotSupportedException($"Escalation Manager, CAL.GetDateWithWorkingMinutes: Unable to get date with {minutes} working minutes from {date:g}.");
        }

        /// <summary>
        ///     The add working days.
        /// </summary>
        /// <param name="start">
        ///     The start.
        /// </param>
        /// <param name="days">
        ///     The days.
        /// </param>
        /// <returns>
        ///     The <see cref="DateTime" />.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// </exception>
        private DateTime AddWorkingDays(DateTime start, int days)
        {
            // Below one day, start is returned without moving it to working time.
            if (days < 1)
            {
                return start;
            }

            // Check the time of "start date" and jump to the next working time.
            var date = GetNextWorkingTime(start);
            // Steps the date one day at a time, keeping its time of day, counts only days that
            // have periods, and remembers the periods of the last such day.
            var counter = 0;
            IReadOnlyList<WorkingPeriod> lastWorkingDayPeriods = Array.Empty<WorkingPeriod>();
            var countedDays = 0;
            while (countedDays < days)
            {
                date = date.AddDays(1);
                var workingPeriods = GetDayWorkingHours(date);
                if (workingPeriods is { Count: > 0 })
                {
                    countedDays++;
                    lastWorkingDayPeriods = workingPeriods;
                }

                if (counter++ > _maxAttemptCount)
                {
                    throw new NotSupportedException($"Escalation Manager, CAL.{nameof(AddWorkingDays)}: Unable to add {days} day(s) to date {start:g} after {_maxAttemptCount} attempts.");
                }
            }

            var dayTime = date.GetDayTime();
            // Non-empty here, because the loop ends only right after a counted day.
            var maxEnd = lastWorkingDayPeriods.Max(period => period.EndTime);

            // A time past the last period's end carries the overflow as working minutes into later
            // days; otherwise the date moves to working time, staying put on a period's end.
            var result = dayTime > maxEnd ? AddWorkingMinutes(date, dayTime - maxEnd) : GetNextWorkingTime(date, true);
            _logger.Debug("CAL: AddWorkingDays: {0:g} + {1} w.day(s) = {2:g}", start, days, result);

            return result;
        }

        /// <summary>
        ///     The get day remaining working minutes.
        /// </summary>
        /// <param name="dayHours">
        ///     The day hours.
        /// </param>
        /// <param name="currentMinutes">
        ///     The current minutes.
        /// </param>
        /// <returns>
        ///     The <see cref="int" />.
        /// </returns>
        private static int GetDayRemainingWorkingMinutes(IReadOnlyList<WorkingPeriod> dayHours, int currentMinutes)
        {
            // Adds the full length of periods starting at or after this minute plus the rest of
            // the current one; at 10:00 with 08:00-12:00 and 13:00-17:00 that is 120 + 240 = 360.
            var minutes = 0;
            if (dayHours is { Count: > 0 })
            {
                foreach (var period in dayHours)
                {
                    if (currentMinutes <= period.StartTime)
                    {
                        minutes += period.EndTime - period.StartTime;
                    }
                    else if (currentMinutes >= period.StartTime && currentMinutes < period.EndTime)
                    {
                        minutes += period.EndTime - currentMinutes;
                    }
                }
            }

            return minutes;
        }
    }
}
