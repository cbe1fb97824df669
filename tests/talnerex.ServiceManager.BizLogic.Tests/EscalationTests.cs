/*
 * Tests how a service time profile turns reaction and solution times into deadlines that count
 * only working time, skip weekends and holidays and shift by pausing periods, and how journal rows
 * become pausing periods. Each deadline test builds a fresh weekday profile with Profile, passes a
 * request through Deadlines to AddWorkingTimes and checks the points it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.ServiceManager.BizLogic.EscalationManager;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.Platform.Journal;
using Xunit;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class EscalationTests
    {
        // Monday to Friday 08:00-17:00 in UTC; 2026-12-14 is a Monday.
        private static ServiceTimeProfile Profile(params DateTime[] holidays)
        {
            // Minutes from midnight: 480 to 1020 is 08:00 to 17:00, and one list object serves all
            // five weekdays.
            var day = new List<WorkingPeriod> { new WorkingPeriod(8 * 60, 17 * 60) };
            var week = new Dictionary<DayOfWeek, IList<WorkingPeriod>>();
            // Saturday and Sunday get no entry, so they hold no working time.
            foreach (var d in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday })
                week[d] = day;
            return ServiceTimeProfile.CreateServiceTimeProfile(new ServiceTimeProfile.Config
            {
                ID = Guid.NewGuid(),
                TimeZone = TimeZoneInfo.Utc,
                WorkingTimes = new WeekWorkingHours(week),
                Holidays = new ServiceTimeProfile.DynamicHolidays(49, holidays)
            });
        }

        /// <summary>
        /// One unit covers both reaction and solution, and the pausing periods go in as given.
        /// </summary>
        private static ActivityEscalationData Deadlines(ServiceTimeProfile profile, DateTime created, int reaction, int solution,
            SLATimeUnit unit, params PausingPeriod[] pausings) =>
            profile.AddWorkingTimes(new ActivityEscalationRequest
            {
                CreatedDate = created,
                Reaction = new EscalationTimeSpan(reaction, unit),
                Solution = new EscalationTimeSpan(solution, unit),
                PausingPeriods = pausings
            });

        /// <summary>
        /// In the Friday case 30 minutes are used up to 17:00 and the other 30 from Monday 08:00
        /// on.
        /// </summary>
        [Theory]
        // Deadlines count working time only: 2h from Monday 16:00 end Tuesday 09:00.
        [InlineData("2026-12-14T16:00:00", 2, "2026-12-15T09:00:00")]
        // Created before opening hours: counting starts at 08:00.
        [InlineData("2026-12-14T06:00:00", 1, "2026-12-14T09:00:00")]
        // Friday afternoon runs over the weekend.
        [InlineData("2026-12-18T16:30:00", 1, "2026-12-21T08:30:00")]
        public void Reaction_deadline_counts_working_hours(string created, int hours, string expected)
        {
            var data = Deadlines(Profile(), DateTime.Parse(created), hours, 0, SLATimeUnit.Hours);

            Assert.Equal(DateTime.Parse(expected), data.ReactionPoint);
            Assert.Null(data.SolutionPoint);
            Assert.True(data.SolutionPointZeroValue);
        }

        [Fact]
        public void Holidays_are_skipped()
        {
            // Friday 16:00 plus 2 hours: one hour runs to 17:00, the weekend and the holiday
            // Monday hold none, so the second hour runs from Tuesday 08:00 to 09:00.
            var data = Deadlines(Profile(new DateTime(2026, 12, 21)), new DateTime(2026, 12, 18, 16, 0, 0), 2, 2, SLATimeUnit.Hours);

            Assert.Equal(new DateTime(2026, 12, 22, 9, 0, 0), data.ReactionPoint);
        }

        [Fact]
        public void Pausing_moves_the_deadline_by_the_paused_time()
        {
            // 4 working hours from 09:00, paused at 10:00 for 60 minutes: 14:00.
            var data = Deadlines(Profile(), new DateTime(2026, 12, 14, 9, 0, 0), 4, 4, SLATimeUnit.Hours,
                new PausingPeriod(new DateTime(2026, 12, 14, 10, 0, 0), 60));

            Assert.Equal(new DateTime(2026, 12, 14, 14, 0, 0), data.SolutionPoint);
        }

        [Fact]
        public void Pausing_after_the_deadline_does_not_count()
        {
            var data = Deadlines(Profile(), new DateTime(2026, 12, 14, 9, 0, 0), 1, 1, SLATimeUnit.Hours,
                new PausingPeriod(new DateTime(2026, 12, 14, 15, 0, 0), 60));

            // The reaction deadline is 10:00, so the pause starting at 15:00 lies past it and adds
            // nothing.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0), data.ReactionPoint);
        }

        [Fact]
        public void Days_count_as_whole_working_days()
        {
            var data = Deadlines(Profile(), new DateTime(2026, 12, 14, 10, 0, 0), 1, 2, SLATimeUnit.Days);

            // With nine working hours a day, one day from Monday 10:00 ends Tuesday 10:00 and two
            // days end Wednesday 10:00.
            Assert.Equal(new DateTime(2026, 12, 15, 10, 0, 0), data.ReactionPoint);
            Assert.Equal(new DateTime(2026, 12, 16, 10, 0, 0), data.SolutionPoint);
        }

        [Fact]
        public void Journal_pausing_entries_become_sorted_pausing_periods()
        {
            // The journal table has just the columns each row fills: date, action as int, and
            // serialized parameters.
            var journal = new DataTable();
            journal.Columns.Add("CreatedDate", typeof(DateTime));
            journal.Columns.Add("ActivityAction", typeof(int));
            journal.Columns.Add("SolutionParams", typeof(string));
            void Add(DateTime date, ActivityAction action, int duration)
            {
                // The duration travels as a "duration" parameter serialized into SolutionParams.
                var parameters = new JournalEntryParameterCollection { new JournalEntryParameter("duration", duration) };
                journal.Rows.Add(date, (int)action, parameters.Serialize());
            }
            var olaStart = new DateTime(2026, 12, 14, 8, 0, 0);
            // Rows go in out of date order, the Tuesday entry first, so the expected order shows
            // the result is sorted by date.
            Add(new DateTime(2026, 12, 15, 9, 0, 0), ActivityAction.SetWaitingStateVendor, 30);
            Add(new DateTime(2026, 12, 14, 9, 0, 0), ActivityAction.SetWaitingStateCustomer, 15);
            Add(olaStart, ActivityAction.SetWaitingStateCustomer, 45);         // not after the OLA start
            Add(new DateTime(2026, 12, 14, 10, 0, 0), ActivityAction.Accept, 20); // no pausing action
            Add(new DateTime(2026, 12, 14, 11, 0, 0), ActivityAction.Service, 0);  // no duration

            // Of the five rows only the Monday 09:00 and Tuesday 09:00 waiting-state entries
            // remain, in date order.
            var periods = DataHelper.GetPausingPeriods(journal, olaStart);

            Assert.Equal(2, periods.Length);
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), periods[0].PausedDate);
            Assert.Equal(15, periods[0].PausedMinutes);
            Assert.Equal(30, periods[1].PausedMinutes);
        }
    }
}
