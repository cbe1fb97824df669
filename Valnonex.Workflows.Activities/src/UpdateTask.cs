using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Svc = Valnonex.Contracts.ServiceManagement.ServiceContracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Update an existing task with data from input arguments.
    /// Allows to update status, notification flags and the task-specific fields.
    /// </summary>
    /// <userdoc>
    /// The Update Task activity is used to update changeable attributes of a task which was created beforehand with a Create Task activity.
    /// </userdoc>
    public sealed class UpdateTask : TaskOperationActivity
    {
        /// <summary>
        /// Mandatory argument. Identifies task which should be modified.
        /// </summary>
        /// <value>The task id.</value>
        [Category("Input")]
        [RequiredArgument]
        [DisplayName("Task ID")]
        public Common.Data.ObjectReference Task { get; set; }


        /// <summary>
        /// Modified task journal entry.
        /// </summary>
        /// <value>The journal entry.</value>
        [DisplayName("Journal Entry")]
        [Category("Properties")]
        public Common.Data.ResourceDescriptor JournalEntry { get; set; }


        /// <summary>
        /// Modified task status.
        /// </summary>
        /// <value>The status.</value>
        [Category("Properties")]
        public Common.Data.PickupReference Status { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTask"/> class.
        /// </summary>
        public UpdateTask()
        {
            DisplayName = "Update Task";
            NotifyRelatedUsers = UndefinedBool.NotSet;
            NotifyResponsible = UndefinedBool.NotSet;
        }


        /// <summary>
        /// When implemented in a derived class, performs the execution of the activity.
        /// </summary>
        /// <param name="context">The execution context under which the activity executes.</param>
        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            var ext = context.GetExtension<IExtensionExecutor>();
            using (ext.CreateContextScope(context))
            {
                UpdateTaskInfo updateTicketInfo = new UpdateTaskInfo
                {
                    Id = processor.GetSingleObjectId(Task)
                };

                // Unlike UpdateChange, no -1 sentinel is sent; State is assigned only when a
                // status was picked, so an empty Status leaves the task's state at the
                // UpdateTaskInfo default.
                int? state = processor.GetPickupValue(Status);
                if (state != null)
                {
                    updateTicketInfo.State = state.Value;
                }

                updateTicketInfo.JournalEntry = processor.GenerateStringFromResourceDescriptor(JournalEntry, "JournalEntry", false);
                // Called last, so shared task fields are written after Id, State and JournalEntry.
                FillTaskInfo(updateTicketInfo, processor, context);

                context.GetExtension<IExtensionExecutor>().Execute<Svc.ITaskService>(svc => svc.Update(updateTicketInfo));
            }
        }
    }
}
