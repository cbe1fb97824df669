using System;
using System.Collections.Generic;
using Valnonex.Contracts.Common;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    /// <summary>
    /// Service interface for workflow related operations.
    /// </summary>
    public interface IWorkflowManager
    {
        /// <summary>
        /// Start workflow with parameters.
        /// </summary>
        /// <param name="workflowId">The workflow Identifier.</param>
        /// <param name="arguments">Arguments of workflow.</param>
        /// <param name="parameters">Dictionary of attribute names and values.</param>  
        /// <returns>Workflow start result.</returns>
        StartAsyncOperationResult StartWorkflow(Guid workflowId, object arguments, IEnumerable<KeyValuePair<string, IEnumerable<string>>> parameters = default(IEnumerable<KeyValuePair<string, IEnumerable<string>>>));

        /// <summary>
        /// Start designated workflow with designated objects.
        /// </summary>
        /// <param name="actionId">Action Identifier.</param>
        /// <param name="objects">Selected objects and related workflow paths.</param>
        /// <returns>Workflow start result.</returns>        
        StartAsyncOperationResult StartWorkflowAction(Guid actionId, Dictionary<Guid, string> objects);

        /// <summary>
        /// Gets the workflow descriptor. The method throws fault when there is not described target type argument in this workflow.
        /// </summary>
        /// <param name="workflowId">The workflow id.</param>
        /// <returns>OperationDescriptor instance.</returns>
        OperationDescriptor GetWorkflowDescriptor(Guid workflowId);

        /// <summary>
        /// Set execution engine options for workflow process
        /// </summary>
        /// <param name="setExecutionEngine">options for setting execution engine</param>
        /// <returns>setting execution engine response</returns>
        SetExecutionEngineResult SetExecutionEngine(SetExecutionEngine setExecutionEngine);

        /// <summary>
        /// Reanimates workflow process, change status of process step from Finished to Paused and create bookmark by last callstack status.
        /// </summary>
        /// <param name="workflowInstanceIds">Id of workflow instance</param>
        /// <param name="reanimateAborted">Make reanimate for aborted (timed-out) workflows also</param>
        void WorkflowProcessReanimate(Guid[] workflowInstanceIds, bool reanimateAborted);

        /// <summary>
        /// Starts a new subworkflow for an existing workflow instance.
        /// </summary>
        /// <param name="subWfData">The data needed for starting a new subworkflow instance.</param>
        Guid StartSubWorkflow(StartSubWorkflowData subWfData);
    }
}
