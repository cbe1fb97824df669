/*
 * Named workflow argument whose value may be any object.
 */
namespace Valnonex.Workflows.Contracts
{
    public interface IWorkflowArgument
    {
        string Name { get; set; }

        object Value { get; set; }
    }
}
