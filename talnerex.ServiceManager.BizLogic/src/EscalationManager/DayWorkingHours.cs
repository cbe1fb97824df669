/*
 * Read-only list of one day's working periods, copied into an array when built so that later
 * changes to the source sequence don't show through.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    internal sealed class DayWorkingHours : IReadOnlyList<WorkingPeriod>
    {
        private readonly WorkingPeriod[] _workingPeriods;

        public DayWorkingHours(IEnumerable<WorkingPeriod> periods) => _workingPeriods = periods.ToArray();

        public int Count => _workingPeriods.Length;

        public WorkingPeriod this[int index] => _workingPeriods[index];

        public IEnumerator<WorkingPeriod> GetEnumerator() => ((IEnumerable<WorkingPeriod>)_workingPeriods).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
