/*
 * Engine running a workflow; values start at one, so zero names none.
 */
namespace Valnonex.Workflows.Contracts.Process
{
    public enum WorkflowEngine
    {
        AppFabric = 1,
        Worker = 2,
        CloudWorker = 3
    }
}
