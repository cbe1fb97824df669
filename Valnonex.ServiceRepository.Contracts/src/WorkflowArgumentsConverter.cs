using Valnonex.Workflows.Contracts;

namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// Reads stored input arguments back as WorkflowArgument instances.
    /// </summary>
    public class WorkflowArgumentsConverter : InputArgumentsConverter
    {
        protected override IWorkflowArgument Create(string name, object value)
        {
            return new WorkflowArgument(name, value);
        }
    }
}
