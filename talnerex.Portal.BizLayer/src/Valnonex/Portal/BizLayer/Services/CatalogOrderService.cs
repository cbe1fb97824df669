/*
 * Exposes order approval, provisioning and cancellation steps by forwarding each call to one of
 * three components that every service instance creates. Approval calls go to CatalogOrderApproval,
 * booking provisioning goes to CatalogOrderProvisioning, and cancel and rebook calls go to
 * OrderComponent. No state is shared between the components here, and no call order is enforced.
 */
using System;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.OrderProcessing;
using talnerex.Portal.BizLayer.Provisioning;

namespace Valnonex.Portal.BizLayer.Services
{
	public class CatalogOrderService : ICatalogOrderService
	{
        protected CatalogOrderApproval ApprovalComponent { get; private set; }

        protected CatalogOrderProvisioning ProvisioningComponent { get; private set; }

        protected OrderComponent OrderComponent { get; private set; }

        /// <summary>
        /// All three components are built eagerly, so constructing the service constructs every
        /// component even if only one is used.
        /// </summary>
        public CatalogOrderService()
        {
            ApprovalComponent = new CatalogOrderApproval();
            ProvisioningComponent = new CatalogOrderProvisioning();
            OrderComponent = new OrderComponent();
        }

        public CreateApprovalTasksResult CreateApprovalTasks(CreateApprovalTasksInfo info)
        {
            return ApprovalComponent.CreateApprovalTasks(info);
        }

        public CalculateApprovalDecidersResult CalculateApprovalDeciders(CreateApprovalTasksInfo info)
        {
            return ApprovalComponent.CalculateApprovalDeciders(info);
        }

        public void CompleteApprovalWorkflow(CompleteApprovalWorkflowInfo info)
        {
            ApprovalComponent.CompleteApprovalWorkflow(info);
        }

        /// <summary>
        /// The second argument is always true here, so callers of this contract cannot choose the
        /// other value that CatalogOrderApproval accepts.
        /// </summary>
        public void ProcessApprovalWorkflowTaskDecision(Guid taskId)
        {
            ApprovalComponent.ProcessApprovalWorkflowTaskDecision(taskId, true);
        }

        public void FinishBookingProvisioning(FinishProvisioningInfo finishProvisioningInfo)
        {
            ProvisioningComponent.FinishBookingProvisioning(finishProvisioningInfo);
        }

        public void CancelOrders(Guid[] ordersId)
        {
            OrderComponent.CancelOrders(ordersId);
        }

        public void CancelBookings(Guid[] bookingsId)
        {
            OrderComponent.CancelBookings(bookingsId);
        }

        public Guid[] PrepareRebookBookings(Guid[] bookingObjectIds, Guid? userID)
        {
            return OrderComponent.PrepareRebookBookings(bookingObjectIds, userID);
        }
    }
}
