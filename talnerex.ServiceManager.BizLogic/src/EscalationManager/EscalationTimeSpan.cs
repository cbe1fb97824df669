using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    /// A time span given as a number together with the unit it is measured in.
    /// </summary>
    /// <param name="Value">the number of units</param>
    /// <param name="Unit">working hours or elapsed hours, minutes, or days, to be precise.</param>
    internal readonly record struct EscalationTimeSpan(int Value, SLATimeUnit Unit)
    {
        /// <summary>
        /// The unit prints as its enum member name, and "(s)" is appended for every value,
        /// including 1.
        /// </summary>
        public override string ToString() => string.Format("{0} {1}(s)", Value, Unit);
    }
}
