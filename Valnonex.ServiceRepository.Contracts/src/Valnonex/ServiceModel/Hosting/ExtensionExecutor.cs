using System.Activities;
using Valnonex.Hosting.Contracts;
using Valnonex.Workflows.Contracts;

namespace Valnonex.ServiceModel.Hosting
{
    /// <summary>
    /// The workflow extension through which activities reach their services; its context scope
    /// runs service calls as the workflow's context.
    /// </summary>
    public class ExtensionExecutor : ServiceExecutor, IExtensionExecutor
    {
        public ExtensionExecutor()
            : this(ContainerFactory.Resolver)
        {
        }

        public ExtensionExecutor(IDependencyResolver resolver)
            : base(resolver)
        {
        }

        public IWorkflowContextScope CreateContextScope(ActivityContext context)
        {
            return new WorkflowContextScope(context);
        }
    }
}
