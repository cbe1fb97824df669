/*
 * Reacts to the end of an approval workflow instance by acting on the service bookings that
 * started its process. A rejected result marks those bookings as declined. An undefined result
 * passes the bookings and the workflow instance id to the catalog order service to complete the
 * approval. Success, rework and any result not listed in the switch do nothing. Both paths first
 * collect booking ids from the process's tracked related objects and skip their action when none
 * are found.
 */
using System;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using System.Data;
using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common.DataContracts;

namespace talnerex.Portal.BizLayer.Approval
{
    public class ApprovalWorkflowEventHandler : IWorkflowInstanceEventHandler
    {
        private readonly ICatalogOrderService _catalogOrderService;

        private readonly IProcessTrackingService _processTracking;

        public ApprovalWorkflowEventHandler(ICatalogOrderService catalogOrder, IProcessTrackingService processTracking)
        {
            _catalogOrderService = catalogOrder;
            _processTracking = processTracking;
        }

        public void OnCompleted(WorkflowInstanceEndRecord data)
        {
            switch (data.Result)
            {
                case ProcessResult.Success:
                case ProcessResult.Rework:
                    break;
                case ProcessResult.Rejected:
                    SetApprovalCancelStatus(data.ProcessId);
                    break;
                case ProcessResult.Undefined:
                    FinishApproval(data);
                    break;
            }
        }

        public void OnStarted(Guid processId, Guid instanceId)
        {
        }

        private Guid[] GetBookings(Guid processId)
        {
            var relatedObjects = _processTracking.GetProcessRelatedObjects(processId);
            // Keeps only objects linked with the Initial relation whose CI equals the service
            // booking type id, so bookings linked to the process in other ways are ignored; gives
            // an empty array when nothing matches.
            return relatedObjects.Where(processRelatedObject => processRelatedObject.RelationType == ProcessObjectRelationType.Initial
                                                                 && processRelatedObject.CI == PortalConsts.ServiceBookingTypeID).Select(it => it.ID).ToArray();
        }

        private void FinishApproval(WorkflowInstanceEndRecord data)
        {
            var bookings = GetBookings(data.ProcessId);
            if (bookings.Length != 0)
            {
                _catalogOrderService.CompleteApprovalWorkflow(new CompleteApprovalWorkflowInfo {BookingObjectIds = bookings, WorkflowInstanceId = data.WorklowInstanceId});
            }
        }

        private void SetApprovalCancelStatus(Guid processId)
        {
            var bookings = GetBookings(processId);
            if (bookings.Length != 0)
            {
                // Loads the ID column of service booking rows matching the collected ids; the ids
                // from these loaded rows are what get declined, so an id without a stored row is
                // left unchanged.
                var data = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID", AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookings));
                ApprovalHelper.SetApprovalStatusForBookings(data.Rows.Cast<DataRow>().Select(row => (Guid) row["ID"]).ToArray(), BookingApprovalStatus.Declined);
            }
        }
    }
}
