using System;
using System.ServiceModel;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.ServiceContracts
{
    /// <summary>
    /// Order operations the ordering workflows and the cancel wizards call: approval tasks, the end
    /// of approval and provisioning, cancelling orders and bookings.
    /// </summary>
    [ServiceContract]
    public interface ICatalogOrderService
    {
        [OperationContract]
        CreateApprovalTasksResult CreateApprovalTasks(CreateApprovalTasksInfo info);

        [OperationContract]
        void FinishBookingProvisioning(FinishProvisioningInfo info);

        [OperationContract]
        void CompleteApprovalWorkflow(CompleteApprovalWorkflowInfo info);

        [OperationContract]
        void ProcessApprovalWorkflowTaskDecision(Guid taskId);

        [OperationContract]
        void CancelOrders(Guid[] ordersId);

        [OperationContract]
        void CancelBookings(Guid[] bookingsId);
    }
}
