/*
 * Holds the inputs for one activity's escalation: its creation time, its reaction and solution
 * time spans, and an array of pausing periods.
 */
using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    ///     The activity escalation request.
    /// </summary>
    internal sealed class ActivityEscalationRequest
    {
        public DateTime CreatedDate { get; init; }

        public EscalationTimeSpan Reaction { get; init; }

        public EscalationTimeSpan Solution { get; init; }

        public PausingPeriod[] PausingPeriods { get; init; }
    }
}
