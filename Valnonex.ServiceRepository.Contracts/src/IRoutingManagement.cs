/*
 * Declares a service contract to reload routing for one virtual path or for all of them. Both
 * operations are request-reply, not one-way.
 */
namespace Valnonex.ServiceRepository.Contracts
{
    using System.ServiceModel;

    /// <summary>Defines the functions to reload routings</summary>
    [ServiceContract(Namespace = "http://valnonex.com/Services/WorkflowManagement/v1")]
    public interface IRoutingManagement
    {
        [OperationContract(IsOneWay = false)]
        void Reload(string virtualPath);

        [OperationContract(IsOneWay = false)]
        void ReloadAll();
    }
}
