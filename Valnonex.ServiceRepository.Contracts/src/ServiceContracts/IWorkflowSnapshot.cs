/*
 * Declares a WCF contract with one HTTP GET operation that returns a workflow instance's snapshot.
 */
using Valnonex.ServiceRepository.Contracts.DataContracts;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
    public interface IWorkflowSnapshot
    {
        /// <summary>
        /// instanceId binds from the query as a string, not a Guid.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Workflow?InstanceId={instanceId}", BodyStyle = WebMessageBodyStyle.Bare)]
        WorkflowSnapshotInfo GetSnapshot(string instanceId);
    }
}
