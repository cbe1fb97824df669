/*
 * Process tracking states; every value after Undefined is a distinct power of two, so states can
 * be combined as bits, for example Active|Failed gives 5.
 */
namespace Valnonex.Workflows.Contracts.Process
{
    public enum WorkflowProcessTrackingState
    {
        Undefined = 0,
        Active = 1,
        Completed = 2,
        Failed = 4,
        Terminated = 8,
        Canceled = 16,
        Suspended = 32,
        Queued = 64,
        Executing = 128,
        Terminating = 256,
        Canceling = 512,
        Suspending = 1024,
        Starting = 2048
    }
}
