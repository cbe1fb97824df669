/*
 * Read-only map from weekday to that day's working periods. Each list is wrapped in
 * DayWorkingHours, which is exposed as IReadOnlyList. A null input gives an empty map. Unlike a
 * usual dictionary, a missing day yields null instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	internal class WeekWorkingHours : IReadOnlyDictionary<DayOfWeek, IReadOnlyList<WorkingPeriod>>
	{
		private readonly IDictionary<DayOfWeek, DayWorkingHours> _workingHours;

		public WeekWorkingHours(IDictionary<DayOfWeek, IList<WorkingPeriod>> workingHours)
		{
			_workingHours = workingHours?.ToDictionary(kv => kv.Key, kv => new DayWorkingHours(kv.Value)) ?? new Dictionary<DayOfWeek, DayWorkingHours>();
		}

		public IEnumerable<DayOfWeek>           Keys   => _workingHours.Keys;
		public IEnumerable<IReadOnlyList<WorkingPeriod>> Values => _workingHours.Values;

		public int Count => _workingHours.Count;

		/// <summary>
		/// Returns null for a missing day, where a standard dictionary indexer would throw.
		/// </summary>
		public IReadOnlyList<WorkingPeriod> this[DayOfWeek key] => _workingHours.TryGetValue(key, out DayWorkingHours value) ? value : null;

		public bool ContainsKey(DayOfWeek key) => _workingHours.ContainsKey(key);

		public IEnumerator<KeyValuePair<DayOfWeek, IReadOnlyList<WorkingPeriod>>> GetEnumerator() => _workingHours.Select(kv => new KeyValuePair<DayOfWeek, IReadOnlyList<WorkingPeriod>>(kv.Key, kv.Value)).GetEnumerator();

		public bool TryGetValue(DayOfWeek key, out IReadOnlyList<WorkingPeriod> value)
		{
			if(_workingHours.TryGetValue(key, out DayWorkingHours dayWorkingHours))
			{
				value = dayWorkingHours;
				return true;
			}

			value = null;
			return false;
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Looks up the periods by the weekday of the date. Returns null when that weekday has no
		/// entry.
		/// </summary>
		public IReadOnlyList<WorkingPeriod> GetWorkingHoursForDay(DateTime date) => TryGetValue(date.DayOfWeek, out IReadOnlyList<WorkingPeriod> wts)
			? wts
			: null;
	}
}
