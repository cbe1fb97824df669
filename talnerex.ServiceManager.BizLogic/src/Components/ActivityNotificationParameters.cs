using System;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// notification cycle
    /// </summary>
    public enum RepeatNotificationCycle
    {
        /// <summary>
        /// Repeat notification each one day
        /// </summary>
        Daily = 1,
        /// <summary>
        /// Repeat notification each chosen days
        /// </summary>
        EveryXDays = 2,
        /// <summary>
        /// No repeat on notification
        /// </summary>
        Never = 3
    }

    /// <summary>
    /// For Repeat notification SLA and OLA checking must choose
    /// </summary>
    [Flags]
    public enum EscalationCalculations
    {
        /// <summary>
        /// Flag values that can be combined; All sets both the SLA and OLA bits.
        /// </summary>
        None = 0,
        Sla = 1,
        Ola = 2,
        All = Sla | Ola
    }
}
