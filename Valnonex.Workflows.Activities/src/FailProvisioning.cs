/*
 * Marks a service booking's provisioning as failed: inside a context scope from the workflow's
 * extension executor, it builds a finish-provisioning record from the bound booking ID with the
 * success flag false, and passes it to the catalog order service in one call.
 */
using System;
using System.Activities;
using System.ComponentModel;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public class FailProvisioning : ObjectReferenceActivity
    {
        [RequiredArgument]
        [Category("Input")]
        [DisplayName("Service Booking ID")]
        public InArgument<Guid> BookingObjectId { get; set; }

        public FailProvisioning()
        {
            DisplayName = "Fail Provisioning";
        }

        protected override void Execute(NativeActivityContext context)
        {
             IExtensionExecutor extensionExecutor = context.GetExtension<IExtensionExecutor>();

            using (extensionExecutor.CreateContextScope(context))
            {
               var finishProvisioningInfo = new FinishProvisioningInfo()
               {
                   BookingObjectId = BookingObjectId.Get(context),
                   Successfully = false,
               };

                // The call runs inside the scope opened above, so the scope is disposed only after
                // it returns or throws.
                extensionExecutor.Execute<ICatalogOrderService>(svc => svc.FinishBookingProvisioning(finishProvisioningInfo)); 
            }
        }
    }
}
