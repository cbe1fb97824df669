/*
 * Bookmark states from Active (1) to Terminated (6); no member has the value 0.
 */
namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    public enum WorkflowBookmarkState
    {
        Active = 1,
        Closing = 2,
        Canceling = 3,
        Closed = 4,
        Canceled = 5,
        Terminated = 6
    }
}
