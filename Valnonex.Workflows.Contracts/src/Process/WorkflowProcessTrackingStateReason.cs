/*
 * Reason for a tracking state change; values start at one, so zero names none.
 */
namespace Valnonex.Workflows.Contracts.Process
{
    public enum WorkflowProcessTrackingStateReason
    {
        Unknown = 1,

        Start = 2,

        BookmarkResume = 3,

        Aborted = 4,

        Unsuspend = 5,

        Terminated = 6,

        ApplicationStateChange = 7
    }
}
