/*
 * Closes a single task the same way CloseChange closes a change, but sends a plain CloseTicketInfo
 * to the task service.
 */
using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public sealed class CloseTask : CloseTicketActivity
    {
        public CloseTask()
        {
            DisplayName = "Close Task";
        }

        [Category("Input")]
        [RequiredArgument]
        public ObjectReference Task { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            var extensionExecutor = context.GetExtension<IExtensionExecutor>();
            using (extensionExecutor.CreateContextScope(context))
            {
                var closeTicketInfo = new CloseTicketInfo();
                // The ID is set first because FillCloseTicketInfo looks up the notification flags
                // by this ID and skips them for Guid.Empty.
                closeTicketInfo.Id = processor.GetSingleObjectId(Task);

                FillCloseTicketInfo(closeTicketInfo, processor, context);
                // The close call runs inside the scope opened above, after the info has been fully
                // filled.
                context.GetExtension<IExtensionExecutor>().Execute<ITaskService>(svc => svc.Close(closeTicketInfo));
            }
        }
    }
}
