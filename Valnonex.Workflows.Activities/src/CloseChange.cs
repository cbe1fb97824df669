/*
 * Closes a single change. Inside a workflow context scope it resolves the Change reference to an
 * ID. CloseTicketActivity then fills the solution, reason, workflow instance and notification
 * settings, and the result goes to the change service's Close.
 */
using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public sealed class CloseChange : CloseTicketActivity
    {
        public CloseChange()
        {
            DisplayName = "Close Change";
        }

        [Category("Input")]
        [RequiredArgument]
        public ObjectReference Change { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
            var extensionExecutor = context.GetExtension<IExtensionExecutor>();
            using (extensionExecutor.CreateContextScope(context))
            {
                var closeChangeInfo = new CloseChangeInfo();
                // The ID must be set before FillCloseTicketInfo, because the notification flags
                // are read from the object with this ID and skipped when it is Guid.Empty.
                closeChangeInfo.Id = processor.GetSingleObjectId(Change);
                FillCloseTicketInfo(closeChangeInfo, processor, context);
                extensionExecutor.Execute<IChangeService>(svc => svc.Close(closeChangeInfo));
            }
        }
    }
}
