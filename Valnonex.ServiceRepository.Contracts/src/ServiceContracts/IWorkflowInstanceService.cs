using System;
using System.ServiceModel;
using Valnonex.Contracts.Common;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract()]
    public interface IWorkflowInstanceService
    {
        /// <summary>
        /// Instance control operations take batches of object ids; an empty array is still a valid
        /// call.
        /// </summary>
        [OperationContract()]
        void Cancel(Guid[] selectedObjects);

        [OperationContract()]
        void Terminate(Guid[] selectedObjects);

        [OperationContract()]
        void Suspend(Guid[] selectedObjects);

        [OperationContract()]
        void Resume(Guid[] selectedObjects);

        /// <summary>
        /// Gets the progress steps of the process with the given id.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>Steps of processes.</returns>
        [OperationContract()]
        ProgressStep[] GetSteps(Guid processId);

        [OperationContract()]
        ProcessRelatedObject[] GetRelationObjects(Guid processId);

        /// <summary>
        /// Takes several workflow ids and returns instance ids as one flat array.
        /// </summary>
        [OperationContract()]
        Guid[] GetInstances(Guid[] workflowIds);
    }
}
