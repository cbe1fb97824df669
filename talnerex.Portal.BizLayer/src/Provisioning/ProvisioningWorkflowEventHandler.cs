/*
 * Reacts to provisioning workflow events by updating the service booking the workflow belongs to.
 * Each handler finds the booking through the process tracking service: a related object whose
 * relation type is Object and whose CI is the service booking type. A successful end finishes
 * provisioning through the catalog order service, and an aborted or unsuccessful end marks the
 * booking as failed. A start records the workflow instance ID once.
 */
using System;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using DataReader = talnerex.SPS.DataLayer.DataReader;

namespace talnerex.Portal.BizLayer.Provisioning
{
    public class ProvisioningWorkflowEventHandler : IWorkflowInstanceEventHandler
    {
        private readonly ICatalogOrderService _catalogOrderService;
        private readonly IProcessTrackingService _processTracking;

        public ProvisioningWorkflowEventHandler(ICatalogOrderService catalogOrder, IProcessTrackingService processTracking)
        {
            _catalogOrderService = catalogOrder;
            _processTracking = processTracking;
        }

        public void OnCompleted(WorkflowInstanceEndRecord result)
        {
            // NotStarted and any value not listed do nothing.
            switch (result.Result)
            {
                case ProcessResult.NotStarted:
                    break;
                case ProcessResult.Aborted:
                case ProcessResult.Unsuccessful:
                    SetProvisionedFailedStatus(result.ProcessId);
                    break;
                case ProcessResult.Successful:
                    FinishProvisioning(result);
                    break;
            }
        }

        public void FinishProvisioning(WorkflowInstanceEndRecord data)
        {
            // Empty when the process has no related booking, in which case nothing is finished.
            Guid bookingObjectId = GetBookingId(data.ProcessId);

            if (bookingObjectId != Guid.Empty)
            {
                FinishProvisioningInfo finishInfo = new FinishProvisioningInfo
                {
                    BookingObjectId = bookingObjectId,
                    Successfully = true
                };
                _catalogOrderService.FinishBookingProvisioning(finishInfo);
            }
        }

        /// <summary>
        /// Returns the ID of the first matching related object, so with several bookings only one
        /// is used; with none it returns Guid.Empty.
        /// </summary>
        private Guid GetBookingId(Guid processId)
        {
            ProcessRelatedObject[] relatedObjects = _processTracking.GetProcessRelatedObjects(processId);

            ProcessRelatedObject relatedObject = relatedObjects.FirstOrDefault(processRelatedObject => processRelatedObject.RelationType == ProcessObjectRelationType.Object &&
                                                                                                     processRelatedObject.CI == PortalConsts.ServiceBookingTypeID);
            return relatedObject != null ? relatedObject.ID : Guid.Empty;
        }

        /// <summary>
        /// Stores the workflow instance ID on the booking's class base fragment, located through
        /// the booking's RelatedSVCServiceBookingClassBase.ID value.
        /// </summary>
        public void OnStarted(Guid processId, Guid instanceId)
        {
            Guid bookingObjectId = GetBookingId(processId);

            if (bookingObjectId != Guid.Empty)
            {
                object orderId = DataReader.ObjectReader.GetValue(PortalConsts.ServiceBookingTypeID, bookingObjectId, "RelatedSVCServiceBookingClassBase.ID");

                // The value is used only when it is a Guid; null or DBNull skips the update.
                if (orderId is Guid)
                {
                    SPSFragment fragment = FragmentRequest.GetSPSFragment(PortalConsts.ServiceBookingClassBaseID, (Guid)orderId, "ProvisioningWorkflowID");

                    // Written only while the field is still DBNull, so a later start keeps the
                    // first instance ID.
                    if (fragment["ProvisioningWorkflowID"] is DBNull)
                    {
                        fragment["ProvisioningWorkflowID"] = instanceId;
                        fragment.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetBookingId, marks every matching booking as ProvisionFailed, not just the
        /// first.
        /// </summary>
        private void SetProvisionedFailedStatus(Guid processId)
        {
            ProcessRelatedObject[] relatedObjects = _processTracking.GetProcessRelatedObjects(processId);

            foreach (ProcessRelatedObject relatedObject in relatedObjects)
            {
                if (relatedObject.RelationType == ProcessObjectRelationType.Object && relatedObject.CI == PortalConsts.ServiceBookingTypeID)
                {
                    ProvisioningStateHelper.SetBookingObjectProvisioningState(relatedObject.ID, BookingProvisioningStatus.ProvisionFailed);
                }
            }
        }
    }
}
