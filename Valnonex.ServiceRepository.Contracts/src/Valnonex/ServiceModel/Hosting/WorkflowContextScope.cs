using System.Activities;
using Valnonex.Workflows.Contracts;

namespace Valnonex.ServiceModel.Hosting
{
    /// <summary>
    /// The context scope of the running activity's workflow.
    /// </summary>
    public sealed class WorkflowContextScope : WorkflowContextScopeBase
    {
        public WorkflowContextScope(ActivityContext context)
            : base(context.GetExtension<IWorkflowContextExtention>())
        {
        }
    }
}
