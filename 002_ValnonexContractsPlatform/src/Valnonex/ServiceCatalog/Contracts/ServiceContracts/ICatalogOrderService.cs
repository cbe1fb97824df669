using System.ServiceModel;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.ServiceContracts
{
    /// <summary>
    /// Order operations the ordering workflows call: approval tasks and the end of provisioning.
    /// </summary>
    [ServiceContract]
    public interface ICatalogOrderService
    {
        [OperationContract]
        CreateApprovalTasksResult CreateApprovalTasks(CreateApprovalTasksInfo info);

        [OperationContract]
        void FinishBookingProvisioning(FinishProvisioningInfo info);
    }
}
