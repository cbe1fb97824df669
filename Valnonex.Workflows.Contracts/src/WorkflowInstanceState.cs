namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Represents the state of a workflow instance
    /// </summary>
    public enum WorkflowInstanceState
    {
        /// <summary>
        /// Unknown is 0, so a field that is never set reads as Unknown; member order fixes the
        /// values.
        /// </summary>
        Unknown,

        Executing,

        Executed,

        Canceling,

        Canceled,

        Terminating,

        Terminated,

        Unloading,

        Unloaded
    }
}
