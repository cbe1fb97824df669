using System.Activities;

namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Service for create context scope workflow extension.
    /// </summary>
    public interface IWorkflowContextScopeCreator
    {
        /// <summary>
        /// Create context scope.
        /// </summary>
        IWorkflowContextScope Create(ActivityContext context);
    }
}
