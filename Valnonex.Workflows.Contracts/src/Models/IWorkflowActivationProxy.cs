using System;
using System.Collections.Generic;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Contracts.Models
{
    public interface IWorkflowActivationProxy
    {
        /// <summary>
        /// Takes sequences, while RestartWorkflow takes arrays; use ToArray when passing the same
        /// data to both.
        /// </summary>
        Guid StartWorkflow(IEnumerable<IWorkflowArgument> arguments, IEnumerable<IObjectReference> relatedObjects);

        /// <summary>
        /// inputValue is typed object, so the bookmark may receive any value, including null.
        /// </summary>
        void ResumeWorkflow(Guid instanceId, string bookmarkName, object inputValue);

        /// <summary>
        /// Starts subworkflow activated by callback.
        /// </summary>
        /// <param name="arguments">The input arguments of workflow.</param>
        /// <param name="relatedObjects">The related objects.</param>
        /// <param name="callback">The callback interface to send a message to activated subworkflow on its end.</param>
        Guid StartSubWorkflow(IEnumerable<IWorkflowArgument> arguments, IEnumerable<IObjectReference> relatedObjects, IWorkflowActivationCallback callback);

        /// <summary>
        /// Restart an workflow
        /// </summary>
        void RestartWorkflow(Guid processId, IWorkflowArgument[] arguments, Guid workflowVersionId, IObjectReference[] relatedObjects);
    }
}
