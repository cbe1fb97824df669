namespace Valnonex.Workflows.Contracts.Bookmark
{
    /// <summary>
    /// The available bookmark statuses.
    /// </summary>
    public enum BookmarkState
    {
        /// <summary>
        /// The bookmark is waiting for a resume signal from service or user of Service Manager.
        /// </summary>
        Active = 1,

        /// <summary>
        /// The resume signal has been received, but service and runtime hasn't still started a workflow on instance unloading.
        /// After service has completed unloading of workflow, status of bookmark should be changed on {@link BookmarkState#CLOSED).
        /// </summary>
        Closing = 2,

        /// <summary>
        /// Client or admin (service) requested to cancel bookmark or to close it.
        /// If bookmark closing valid cancellation request should be rejected.
        /// Invalid request should be queued after return from runtime.
        /// May return from {@link BookmarkState#CLOSING), {@link BookmarkState#ACTIVE), {@link BookmarkState#ACTIVATING).
        /// After service has completed unloading of workflow, status of bookmark should be changed on {@link BookmarkState#CLOSED).
        /// </summary>
        Canceling = 3,

        /// <summary>
        /// Bookmark has successfully closed.
        /// </summary>
        Closed = 4,

        /// <summary>
        /// Bookmark has successfully canceled or closed by error.
        /// </summary>
        Canceled = 5,

        /// <summary>
        /// Bookmark is closed by terminate signal.
        /// </summary>
        Terminated = 6,
    }
}
