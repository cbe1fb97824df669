/*
 * Commands applied to a workflow instance; Cancel is zero, the default.
 */
namespace Valnonex.Workflows.Contracts
{
    public enum WorkflowInstanceAction
    {
        Cancel,

        Terminate,

        Resume,

        Suspend
    }
}
