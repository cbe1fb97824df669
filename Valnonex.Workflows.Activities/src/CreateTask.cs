using System;
using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Svc = Valnonex.Contracts.ServiceManagement.ServiceContracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Create a new task and add it generated Task ID into collection of child ticket IDs.
    /// Allows to set status, set notification flags and fill task-specific fields.
    /// </summary>
    /// <userdoc>
    /// The create task activity is commonly used in ticket workflows to create a new task which will be reported back to the parent ticket once the task is completed.
    /// Typical use cases could be wait for the result before a volume order 
    /// should be dispatched or wait until the signature is confirmed before the 
    /// end user can log in with the new account.
    /// 
    /// </userdoc>
    public sealed class CreateTask : TaskOperationActivity
    {
        /// <summary>
        /// Overridden only to add RequiredArgument; get and set pass straight to the base property.
        /// </summary>
        [RequiredArgument]
        public override ResourceDescriptor Summary { get => base.Summary; set => base.Summary = value; }

        [RequiredArgument]
        public override ObjectReference Category { get => base.Category; set => base.Category = value; }


        /// <summary>
        /// New status.
        /// </summary>
        /// <value>The status.</value>
        [Category("Properties")]
        public Common.Data.PickupReference Status { get; set; }


        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>The task.</value>
        [Category("Output")]
        [DisplayName("Task ID")]
        public OutArgument<Guid> Task { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CreateTask"/> class.
        /// </summary>
        public CreateTask()
        {
            DisplayName = "Create Task";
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
                var createTaskInfo = new CreateTaskInfo();
                FillTaskInfo(createTaskInfo, processor, context);
                // Runs after FillTaskInfo, so the owner skip flag is not overwritten by it.
                if (Creator == null)
                {
                    // skip creator. otherwise override Creator property
                    createTaskInfo.SkipSettingOwner = true;
                }

                // State is set only when a status was picked; otherwise the service default
                // applies.
                int? state = processor.GetPickupValue(Status);
                if (state != null)
                {
                    createTaskInfo.State = state.Value;
                }

                var taskId = context.GetExtension<IExtensionExecutor>().Execute<Svc.ITaskService, Guid>(svc => svc.Create(createTaskInfo));
                // The new task is added as a child of the current object under this fixed relation
                // Guid, so the parent can track it.
                AddChildObjectReference(context, new[] { taskId }, new Guid("2bd82345-74d9-4fa5-9159-9fd506343cc7"), true);

                // Task is set only after the child link succeeds; if the link throws, no ID is
                // output.
                Task.Set(context, taskId);
            }
        }
    }
}
