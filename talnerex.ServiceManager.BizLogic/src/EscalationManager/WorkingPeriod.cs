using System.Text;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    /// Time window for one working shift, represented by start and end time in minutes 
    /// relative to the start of the day.
    /// </summary>
    /// <param name="StartTime">Start time in minutes of the shift begin</param>
    /// <param name="EndTime">End time in minutes of the shift end</param>
    public readonly record struct WorkingPeriod(int StartTime, int EndTime)
    {
        /// <inheritdoc />
        public override string ToString()
            => $"{StartTime.FormatMinutes()} - {EndTime.FormatMinutes()}";

        /// <summary>
        /// Records build their default ToString from PrintMembers, but the override above replaces
        /// it. This raw-minute listing applies only if that override is removed. Returning true
        /// means members were written.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(StartTime));
            builder.Append(" = ");
            builder.Append(StartTime);
            builder.Append(", ");
            builder.Append(nameof(EndTime));
            builder.Append(" = ");
            builder.Append(EndTime);
            return true;
        }
    }
}
