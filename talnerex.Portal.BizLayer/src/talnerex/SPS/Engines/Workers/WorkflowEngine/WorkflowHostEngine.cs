using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Services.Workflow;
using Valnonex.Workflows.Contracts.Process;

namespace talnerex.SPS.Engines.Workers.WorkflowEngine
{
    /// <summary>
    /// IWorkflowEngine on the workflow host: new workflows are started through their activation
    /// endpoint, events resume the instance's bookmark through the process manager the host
    /// registers.
    /// </summary>
    public class WorkflowHostEngine : IWorkflowEngine
    {
        public void CreateWorkflowAsync(string workflowName, IDictionary<string, object> initParameters)
        {
            var arguments = initParameters == null
                ? new WorkflowArgument[0]
                : initParameters.Select(p => new WorkflowArgument(p.Key, p.Value)).ToArray();
            new WorkflowFactoryAsync(workflowName).StartWorkflow(arguments);
        }

        /// <summary>
        /// The user and security ids are not needed by the process manager; resuming is always
        /// handed to the host, which runs the instance on its own.
        /// </summary>
        public void ProceedWorkflow(Guid workflowInstanceId, object eventArgs, string queueName, Guid userId, Guid securityFragmentId, bool async)
        {
            if (workflowInstanceId == Guid.Empty)
                throw new ArgumentException("Workflow instance is not specified", nameof(workflowInstanceId));
            if (string.IsNullOrEmpty(queueName))
                throw new ArgumentNullException(nameof(queueName));
            ServiceLocator.Current.GetInstance<IWorkflowProcessManager>().WorkflowProcessResumeBookmark(workflowInstanceId, queueName, eventArgs);
        }
    }
}
