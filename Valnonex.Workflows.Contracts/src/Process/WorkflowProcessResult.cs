/*
 * Final outcome of a process; Success is zero, the default value.
 */
namespace Valnonex.Workflows.Contracts.Process
{
    public enum WorkflowProcessResult
    {
        Success,
        Error,
        Terminate,
        Cancel
    }
}
