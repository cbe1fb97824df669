/*
 * Provides the shared fill step for activities that close a ticket. FillCloseTicketInfo writes the
 * solution text, the closing reason and the workflow instance ID. FillInfo then copies the
 * ticket's notification settings from SPSActivityClassBase onto the info, so callers must set Id
 * beforehand.
 */
using System;
using System.Activities;
using System.ComponentModel;
using Valnonex.Common;
using Valnonex.Common.Extensions;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public abstract class CloseTicketActivity : ObjectReferenceActivity
    {
        [Category("Properties")]
        [RequiredArgument]
        public ResourceDescriptor Solution { get; set; }

        [Category("Properties")]
        [DisplayName("Closing Reason")]
        [RequiredArgument]
        public PickupReference Reason { get; set; }

        protected virtual void FillCloseTicketInfo(CloseTicketInfo taskInfo, ObjectReferenceProcessor processor, ActivityContext context)
        {
            taskInfo.Comments = processor.GenerateStringFromResourceDescriptor(Solution, "Comments");
            int? reason = processor.GetPickupValue(Reason);
            // With no resolved reason, Reason keeps its existing value.
            if (reason.HasValue)
            {
                taskInfo.Reason = reason.Value;
            }
            taskInfo.WorkflowInstanceId = context.WorkflowInstanceId;

            CloseTicketActivity.FillInfo(taskInfo, context);
        }

        private static void FillInfo(CloseTicketInfo info, ActivityContext context)
        {
            // Any exception while reading the notification settings is logged and swallowed, so
            // closing goes on with the flags as they were.
            try
            {
                var executor = context.GetExtension<IExtensionExecutor>();

                // This opens its own context scope, even when the caller is already inside one.
                using (executor.CreateContextScope(context))
                {
                    // Null info or an empty Id leaves all notification flags unset.
                    if (info == null || info.Id == Guid.Empty) return;

                    var reader = executor.Get<IDataReaderProvider>();

                    var rows = reader.GetDataList("SPSActivityClassBase",
                        "NotifyResponsible, NotifyAttachedUsersOnClose, NotifyUsersOfRelatedTicketsOnClose, NotifyInitiatorOnClose",
                        $"[Expression-ObjectID] = '{info.Id}'");

                    // A null result, zero rows or more than one row all leave the flags unchanged.
                    if (rows == null || rows.Length != 1) return;

                    var dr = rows[0];

                    // The first two columns are read as bool?; the last two use the overload that
                    // takes false as its second argument.
                    info.NotifyResponsible = dr.GetField<bool?>("NotifyResponsible");
                    info.SendMailToUsers = dr.GetField<bool?>("NotifyAttachedUsersOnClose");
                    info.SendMailToRelatedResponsibleUsers = dr.GetField("NotifyUsersOfRelatedTicketsOnClose", false);
                    info.SendMailToInitiator = dr.GetField("NotifyInitiatorOnClose", false);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log.Error("Can not fill Close Ticket Info", ex);
            }
        }
    }
}
