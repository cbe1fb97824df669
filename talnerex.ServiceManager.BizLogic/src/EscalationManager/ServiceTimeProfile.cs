/*
 * Models a service time profile: a time zone, per-weekday working periods and an optional holiday
 * set. It converts times between UTC and profile-local time and hands working-time arithmetic to a
 * CalendarCalculator that is built once and reused. Instances come from the Config factory, which
 * sorts, checks and merges each day's periods, or from a database load by object ID, which builds
 * a Config and passes it to that factory. AddWorkingTimes turns a request's creation time and
 * pauses into profile time, adds the reaction and solution spans in working time while skipping
 * the pauses, and converts the deadlines back to UTC.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	internal sealed class ServiceTimeProfile
	{
		private readonly TimeZoneInfo _timeZoneInfo;
		private readonly ICountryHolidays _holidays;
		private readonly WeekWorkingHours _weekWorkingHours;
		private readonly Valnonex.Common.ILog _logger;

		private CalendarCalculator _calculator;

		public Guid ObjectID { get; }

		public TimeSpan? TimeZoneShift => _timeZoneInfo?.BaseUtcOffset;
		/// <summary>
		/// Built on first access from the holidays and working hours. Later calls reuse the same
		/// calculator.
		/// </summary>
		public CalendarCalculator Calculator => _calculator ?? (_calculator = new CalendarCalculator(_holidays, _weekWorkingHours));

		internal sealed class Config
		{
			public Guid ID { get; init; }
			public int Country { get; init; }
			public TimeZoneInfo TimeZone { get; init; }
			public WeekWorkingHours WorkingTimes { get; init; }
			public ICountryHolidays Holidays { get; init; }
			public Valnonex.Common.ILog Logger { get; init; }
		}

		/// <summary>
		/// Lookups use only the date part of the queried value. A null list gives no holidays, and
		/// duplicate dates collapse into one entry.
		/// </summary>
		internal sealed class DynamicHolidays : ICountryHolidays
		{
			private readonly HashSet<DateTime> _holidays;

			public DynamicHolidays(int country, IEnumerable<DateTime> holidays)
			{
				_holidays = holidays == null ? new HashSet<DateTime>() : new HashSet<DateTime>(holidays);
				Country = country;
			}

			public int Country { get; }

			public bool IsHoliday(DateTime date) => _holidays.Contains(date.Date);
		}

		/// <summary>
		/// Stands in when no holiday source is given, so no day is ever a holiday.
		/// </summary>
		private sealed class EmptyHolidays : ICountryHolidays
		{
			public EmptyHolidays(int country) => Country = country;

			public int Country { get; }

			public bool IsHoliday(DateTime date) => false;
		}

		private ServiceTimeProfile(
			Guid id,
			TimeZoneInfo timeZoneInfo, int country, ICountryHolidays holidays, WeekWorkingHours weekWorkingHours,
			Valnonex.Common.ILog logger
		)
		{
			ObjectID = id;

			_timeZoneInfo = timeZoneInfo;
			// A null holiday source becomes EmptyHolidays, so the calculator never receives null.
			_holidays = holidays ?? new EmptyHolidays(country);
			_weekWorkingHours = weekWorkingHours;
			_logger = logger;

			// Count is the number of weekdays with an entry, not the number of periods. A day
			// whose periods were all dropped during sanitising still counts. This only logs a
			// warning and the profile is still built.
			if ( _weekWorkingHours.Count == 0 )
				_logger.Warning("Service Time Profile {0} does not contain any working time entries!", id);
		}

		/// <summary>
		/// Returns null when WorkingTimes is null or empty. A missing time zone falls back to the
		/// server's local zone, and a missing logger falls back to the class logger.
		/// </summary>
		internal static ServiceTimeProfile CreateServiceTimeProfile(Config config)
		{
			var workingTimes = new Dictionary<DayOfWeek, IList<WorkingPeriod>>();
			Valnonex.Common.ILog logger = config.Logger ?? Valnonex.Common.LogFactory.GetLog(typeof(ServiceTimeProfile));

			if ( config.WorkingTimes != null )
			{
				foreach ( var (dayOfWeek, times) in config.WorkingTimes )
					workingTimes.Add(dayOfWeek, SanitizeWorkingTimes(times, logger).ToArray());

				if ( workingTimes.Count > 0 )
				{
					return new ServiceTimeProfile(
						config.ID,
						config.TimeZone ?? TimeZoneInfo.Local,
						config.Country,
						config.Holidays,
						new WeekWorkingHours(workingTimes),
						logger
					);
				}
			}

			logger.Warning("Trying to create an empty STP (no working time defined). Skipping.");
			return null;
		}

		/// <summary>
		/// Each returned row is one working period of the profile. Profile-level columns such as
		/// name, country and time zone are read from the first row only. Returns null when no row
		/// exists or no row has both a start and an end.
		/// </summary>
		public static ServiceTimeProfile CreateServiceTimeProfile(Guid objectId)
		{
			Valnonex.Common.ILog logger = Valnonex.Common.LogFactory.GetLog(typeof(ServiceTimeProfile));

			var fragment = new FragmentRequestBase(
				"SLMConfigClassBase", ColumnSelectOption.List, string.Format(
					"\tT(SVMServiceTimeProfileClassBase).TimeZone.TimeShift as TimeShift,\r\n" +
					"\tT(SVMServiceTimeProfileClassBase)[Profilenumber + '|' + Name] as STPName,\r\n" +
					"\tT(SVMServiceTimeProfileClassBase).TimeZone.TimeZoneId as TimeZoneId,\r\n" +
					"\tT(SVMServiceTimeProfileClassBase).Country As Country,\r\n" +
					"\tT(SVMServiceTimeProfileClassBase).ApplyRegionalHolidays As ApplyRegionalHolidays,\r\n" +
					"\tWeekDayNumber, StartTime, EndTime"
				)
			)
			{
				Where = $"[Expression-ObjectID] = '{objectId}'",
				IsSecured = talnerex.SPS.DataLayer.Security.IsSecured.Unsecured
			};

			fragment.Load();
			DataRowCollection rows = fragment.DataSet.Tables[0].Rows;

			if ( rows.Count == 0 )
			{
				logger.Warning($"Service Time profile with Object ID = '{objectId}' does not exist");
				return null;
			}

			DataRow row = rows[0];

			string   name                  = row.Field<string>("STPName");
			// A missing country becomes -1. Regional holidays apply only when the flag is exactly
			// 1.
			int      country               = row.Field<int?>("Country") ?? -1;
			bool     applyRegionalHolidays = (row.Field<int?>("ApplyRegionalHolidays") ?? 0) == 1;
			decimal? timeShift             = row.Field<decimal?>("TimeShift");
			string   timeZoneId            = row.Field<string>("TimeZoneId");

			// An empty time-zone id leaves the zone null, so the numeric shift is used.
			// FindSystemTimeZoneById throws for an id that is not known.
			TimeZoneInfo timeZoneInfo = string.IsNullOrEmpty(timeZoneId)
				? null
				: TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
			if ( timeZoneInfo == null )
			{
				if ( timeShift.HasValue )
				{
					// Splits a decimal hour shift into hours and minutes. For example, 5.5 gives 5
					// h 30 min. -3.5 floors to -4 with a fraction of 0.5, so it becomes -4 h + 30
					// min = -03:30.
					decimal intPart = Math.Floor(timeShift.Value);

					var    baseUtcOffset = new TimeSpan((int)intPart, (int)(Math.Floor((timeShift.Value - intPart) * 60)), 0);
					string id            = "Custom time zone for " + name;

					// The custom zone has no daylight-saving rules, so its offset is fixed.
					timeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(id, baseUtcOffset, id, id);
				}
				else
				{
					timeZoneInfo = TimeZoneInfo.Local;
				}
			}

			var workingTimes = new Dictionary<DayOfWeek, IList<WorkingPeriod>>();

			foreach ( DataRow dataRow in rows )
			{
				// WeekDayNumber is cast straight to DayOfWeek, where 0 is Sunday.
				var weekDay = (DayOfWeek)dataRow.Field<int>("WeekDayNumber");
				int? startTime = dataRow.Field<int?>("StartTime");
				int? endTime = dataRow.Field<int?>("EndTime");
				// A row with both times adds a period. A row with only one of them logs a warning,
				// and a row with neither logs info. Both of those rows are dropped.
				if ( startTime.HasValue && endTime.HasValue )
				{
					if ( !workingTimes.TryGetValue(weekDay, out IList<WorkingPeriod> dayTimes) )
						workingTimes[weekDay] = dayTimes = new List<WorkingPeriod>();
					dayTimes.Add(new WorkingPeriod(startTime.Value, endTime.Value));
				}
				else if ( startTime.HasValue && !endTime.HasValue || !startTime.HasValue && endTime.HasValue )
				{
					logger.Warning(
						"Service Time Profile {0} has corrupted Start or End working time entry for day {1}",
						name, weekDay
					);
				}
				else
				{
					logger.Info(
						"Service Time Profile {0} does not have Start and End working time entries for day {1}",
						name, weekDay
					);
				}
			}

			if ( workingTimes.Count == 0 )
			{
				logger.Warning("Service Time Profile {0} does not contain any working time entries. It will be skipped.", name);
				return null;
			}

			// Holidays come from the cache only when regional holidays are enabled. Otherwise null
			// is passed and the constructor substitutes EmptyHolidays.
			return CreateServiceTimeProfile(new Config
			{
				ID = objectId,
				Country = country,
				TimeZone = timeZoneInfo,
				WorkingTimes = new WeekWorkingHours(workingTimes),
				Holidays = applyRegionalHolidays
					? EscalationManagerCache.Instance.GetCountryHolidays(country)
					: null,
				Logger = logger
			});
		}

		/// <summary>
		/// A span of zero or less gives a null deadline. The ZeroValue flags mark the exact-zero
		/// case so callers can tell it apart from a negative span. The same converted pause array
		/// is used for both deadlines.
		/// </summary>
		public ActivityEscalationData AddWorkingTimes(ActivityEscalationRequest request)
		{
			DateTime startDate = CastUtcTimeToProfileTime(request.CreatedDate);
			EscalationTimeSpan reaction = request.Reaction;
			EscalationTimeSpan solution = request.Solution;
			PausingPeriod[] pausings = CastFromUtcToProfile(request.PausingPeriods) ?? Array.Empty<PausingPeriod>();

			return new ActivityEscalationData
			{
				ReactionPoint = reaction.Value <= 0 ? null : CastProfileTimeToUtcTime(AddProfileWorkingTime(startDate, reaction, pausings)),
				SolutionPoint = solution.Value <= 0 ? null : CastProfileTimeToUtcTime(AddProfileWorkingTime(startDate, solution, pausings)),

				ReactionPointZeroValue = reaction.Value == 0,
				SolutionPointZeroValue = solution.Value == 0
			};
		}

		/// <summary>
		/// ConvertTimeToUtc treats Utc-kind values as already UTC and other kinds as server-local,
		/// then the result is shifted into profile time.
		/// </summary>
		public int GetWorkingMinutesBetweenUtc(DateTime startDate, DateTime endDate) =>
			GetWorkingMinutesBetween(
				CastUtcTimeToProfileTime(TimeZoneInfo.ConvertTimeToUtc(startDate)),
				CastUtcTimeToProfileTime(TimeZoneInfo.ConvertTimeToUtc(endDate))
			);

		/// <summary>
		/// Both arguments must already be profile-local times.
		/// </summary>
		public int GetWorkingMinutesBetween(DateTime startDate, DateTime endDate) => Calculator.GetWorkingMinutesBetween(startDate, endDate);

		/// <summary>
		/// Takes a UTC time and returns UTC. The search for the next working time runs in profile
		/// time.
		/// </summary>
		public DateTime GetNextWorkingTime(DateTime date)
		{
			DateTime profileDateTime = CastUtcTimeToProfileTime(date);
			return CastProfileTimeToUtcTime(Calculator.GetNextWorkingTime(profileDateTime, false));
		}

		/// <summary>
		/// Works on profile-local time with no conversion.
		/// </summary>
		public DateTime SubtractWorkingMinutes(DateTime date, int duration) => Calculator.SubtractWorkingMinutes(date, duration);

		/// <summary>
		/// The offset is looked up for the given value, so it follows the zone's rules for that
		/// moment. For example, in a +02:00 zone, 10:00 UTC becomes 12:00.
		/// </summary>
		public DateTime CastUtcTimeToProfileTime(DateTime systemDate)
		{
			TimeSpan offset = GetTimeZoneOffset(systemDate);
			return systemDate.Add(offset);
		}

		public DateTime CastProfileTimeToUtcTime(DateTime profileDate)
		{
			TimeSpan fewOffset = GetTimeZoneOffset(profileDate);
			return profileDate.Add(-fewOffset);
		}

		/// <summary>
		/// _timeZoneInfo is never null here, because both factories fall back to a zone.
		/// </summary>
		public TimeSpan GetTimeZoneOffset(DateTime date) => _timeZoneInfo.GetUtcOffset(date);

		/// <summary>
		/// Returns null for a null or empty array, which AddWorkingTimes replaces with an empty
		/// one. Each period's PausedDate is set to profile time.
		/// </summary>
		public PausingPeriod[] CastFromUtcToProfile(PausingPeriod[] periods) => periods == null || periods.Length <= 0 ? null : periods.Select(
			period =>
			{
				period.PausedDate = CastUtcTimeToProfileTime(period.PausedDate);
				return period;
			}
		).ToArray();

		public PausingPeriod[] CastFromProfileToUtc(PausingPeriod[] periods) => periods == null || periods.Length <= 0 ? null : periods.Select(
			period =>
			{
				period.PausedDate = CastProfileTimeToUtcTime(period.PausedDate);
				return period;
			}
		).ToArray();

		/// <summary>
		/// Converts the span to working minutes. Days are converted by the calculator starting from
		/// the given date. Pauses are then walked in array order. Working minutes up to each pause
		/// start are taken from the budget, and the cursor jumps to the next working time after the
		/// pause ends. For example, with a 120-minute budget starting at 09:00 and a 30-minute
		/// pause at 10:00, 60 minutes are used, the cursor moves to 10:30, and the result is 11:30.
		/// </summary>
		private DateTime AddProfileWorkingTime(DateTime date, EscalationTimeSpan span, PausingPeriod[] pausings)
		{
			(int value, SLATimeUnit timeUnit) = span;
			if ( value <= 0 ) return date;

			int remainMinutes = timeUnit switch
			{
				SLATimeUnit.Minutes => value,
				SLATimeUnit.Hours => value * 60,
				SLATimeUnit.Days => Calculator.ConvertWorkingDaysToMinutes(date, value),
				_ => throw new ArgumentOutOfRangeException(nameof(span), $"Unsupported time unit: {timeUnit}. Please use Minute, Hour or Day.")
			};

			DateTime extendedDate = date;
			int      minutes      = remainMinutes;

			foreach ( var (pausedDate, pauseMinutes) in pausings )
			{
				int minutesTillPause = Calculator.GetWorkingMinutesBetween(extendedDate, pausedDate);
				// A pause that starts after the remaining budget runs out cannot move the
				// deadline, so the walk stops at the first such pause.
				if ( minutesTillPause <= minutes )
				{
					minutes -= minutesTillPause;
					extendedDate = Calculator.GetNextWorkingTime(pausedDate.AddMinutes(pauseMinutes), false);
				}
				else
				{
					_logger.Warning(
						"Pausing period {0:g} with {1} minutes occurs after escalation period ({2} + {3} [{4} min]).",
						pausedDate, pauseMinutes, span, date, minutes
					);
					break;
				}
			}

			return Calculator.AddWorkingMinutes(extendedDate, minutes);
		}

		/// <summary>
		/// Periods are sorted by start, then by end. Periods whose start is not before their end
		/// are dropped. Overlapping or touching periods are merged into one.
		/// </summary>
		private static IEnumerable<WorkingPeriod> SanitizeWorkingTimes(
			IEnumerable<WorkingPeriod> workingTimes,
			Valnonex.Common.ILog       logger
		)
		{
			var times = workingTimes.OrderBy(wt => wt.StartTime)
									.ThenBy(wt => wt.EndTime)
									.ToArray();

			var skippedTimes = new HashSet<WorkingPeriod>();

			for ( int index = 0 ; index < times.Length ; index++ )
			{
				WorkingPeriod time = times[index];
				if ( skippedTimes.Contains(time) ) continue;

				if ( time.StartTime >= time.EndTime )
				{
					logger.Warning($"Wrong working time interval: {time}. Skipping.");
					continue;
				}

				for ( int indexOther = index + 1 ; indexOther < times.Length ; indexOther++ )
				{
					WorkingPeriod otherTime = times[indexOther];
					if ( skippedTimes.Contains(otherTime) ) continue;

					// The product is zero or more when the intervals overlap or touch. For 480–720
					// and 720–1020: (720-720)·(1020-480) = 0, so they merge to 480–1020. For
					// 480–600 and 660–720: (600-660)·(720-480) < 0, so both are kept.
					if ( (time.EndTime - otherTime.StartTime) * (otherTime.EndTime - time.StartTime) >= 0 )
					{
						WorkingPeriod prevTime = time;

						skippedTimes.Add(otherTime);
						// Later periods are compared against the widened interval, so chains of
						// overlaps merge into a single period.
						time = new WorkingPeriod(Math.Min(time.StartTime, otherTime.StartTime), Math.Max(time.EndTime, otherTime.EndTime));
						logger.Warning($"Merge working times: ({prevTime}) | ({otherTime}) => ({time})");
					}
				}

				yield return time;
			}
		}

		/// <summary>
		/// Returns null for a weekday with no entry.
		/// </summary>
		public IReadOnlyList<WorkingPeriod> GetWorkingHours(DayOfWeek dayOfWeek) => _weekWorkingHours[dayOfWeek];
	}
}
