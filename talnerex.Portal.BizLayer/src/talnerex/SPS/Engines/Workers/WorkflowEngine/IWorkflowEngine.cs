using System;
using System.Collections.Generic;

namespace talnerex.SPS.Engines.Workers.WorkflowEngine
{
    /// <summary>
    /// The workflow engine as the portal drives it: starts workflows by name and passes events
    /// (such as an approval decision) on to a waiting workflow instance.
    /// </summary>
    public interface IWorkflowEngine
    {
        /// <summary>
        /// Starts a workflow by name with its input parameters; it then runs on its own.
        /// </summary>
        void CreateWorkflowAsync(string workflowName, IDictionary<string, object> initParameters);

        /// <summary>
        /// Resumes the workflow instance that waits on the queue (bookmark) with the event data.
        /// </summary>
        void ProceedWorkflow(Guid workflowInstanceId, object eventArgs, string queueName, Guid userId, Guid securityFragmentId, bool async);
    }
}
