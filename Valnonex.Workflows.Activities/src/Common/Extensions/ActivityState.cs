namespace Valnonex.Workflows.Activities.Common.Extensions
{
    /// <summary>
    /// Object state values of activities (tickets, tasks) as stored in State.
    /// </summary>
    public enum ActivityState
    {
        /// <summary>
        /// Completed (OK).
        /// </summary>
        ENDED_SUCCEDED = 204
    }
}
