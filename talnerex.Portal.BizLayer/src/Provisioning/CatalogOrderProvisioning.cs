/*
 * Finishes provisioning for one booking by passing the booking object id and success flag from the
 * FinishProvisioningInfo to Order.FinishBookingProvisioning.
 */
using System.Xml.Serialization;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer.Provisioning;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.BizLayer.Components;

namespace talnerex.Portal.BizLayer.Provisioning
{
    public class CatalogOrderProvisioning 
    {
        public void FinishBookingProvisioning(FinishProvisioningInfo finishProvisioningInfo)
        {
            Order.FinishBookingProvisioning(finishProvisioningInfo.BookingObjectId, finishProvisioningInfo.Successfully);
        }
    }
}
