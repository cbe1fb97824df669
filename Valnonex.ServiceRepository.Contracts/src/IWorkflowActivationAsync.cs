using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// Defines an service contract to start and resume an workflow instance without out parameter
    /// </summary>
    [ServiceContract(Namespace = "http://valnonex.com/Services/WorkflowActivationAsync/v1")]
    [ServiceKnownType(typeof(WorkflowArgument[]))]
    [ServiceKnownType(typeof(ObjectActionContext[]))]
    public interface IWorkflowActivationAsync
    {
        /// <summary>
        /// Starts an new workflow instance of the current workflow version
        /// </summary>
        /// <param name="inputs">an array of input arguments for the workflow</param>
        /// <param name="relatedObjects">an array of related objects which are always visible in the process</param>
        [OperationContract(IsOneWay = true)]
        void StartWorkflow(WorkflowArgument[] inputs, ObjectReference[] relatedObjects);

        /// <summary>
        /// Resumes an executing workflow instance by passing an value into the wait for receive activity with an bookmark name
        /// </summary>
        /// <param name="instanceId">the id of the started instance</param>
        /// <param name="bookmarkName">the name of the bookmark designed in the Wait For Receive activity</param>
        /// <param name="inputValue">the value which should pass as output of the Wait For Receive</param>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(WorkflowArgument[]))]
        void ResumeWorkflow(Guid instanceId, string bookmarkName, object inputValue);


        /// <summary>
        /// One-way, so WCF requires a void return and the caller gets neither the new instance id
        /// nor any fault once the message is sent. When the id or an error is needed, use the
        /// request-reply StartSubWorkflow on IWorkflowActivation, which takes the same arguments.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartSubWorkflow(WorkflowArgument[] inputs, ObjectReference[] relatedObjects, WorkflowActivationCallback callback);
    }
}
