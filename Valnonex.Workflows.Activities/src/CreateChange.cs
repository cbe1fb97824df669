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
    /// Create a new change ticket using template. Workflow the change depends upon the template.
    /// Allows to set status, set notification flags and fill task-specific fields.
    /// </summary>
    /// <userdoc>
    /// 
    /// The create change activity is used to create a new change object with a specific change template.
    /// Input arguments can either  be filled manually or received from other activities or workflow attributes. 
    /// Note: A child change will automatically be linked to the parent object where a change was started from. 
    /// </userdoc>
    public sealed class CreateChange : ChangeOperationActivity
    {
        /// <summary>
        /// Gets or sets the change.
        /// </summary>
        /// <value>The change.</value>
        [Category("Output")]
        public OutArgument<Guid> Change { get; set; }


        /// <summary>
        /// Gets or sets the change template.
        /// </summary>
        /// <value>The change template.</value>
        [Category("Properties"), DisplayName("Change Template")]
        [RequiredArgument]
        public ObjectReference ChangeTemplate { get; set; }


        /// <summary>
        /// Gets or sets the start workflow immediately.
        /// </summary>
        /// <value><c>true</c> if start workflow immediately; otherwise, <c>false</c>.</value>
        [Category("Properties"), DisplayName("Start Workflow Immediately")]
        [RequiredArgument]
        public bool StartWorkflowImmediately { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CreateChange"/> class.
        /// </summary>
        public CreateChange()
        {
            DisplayName = "Create Change";
        }


        /// <summary>
        /// Executes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            var ext = context.GetExtension<IExtensionExecutor>();
            using (ext.CreateContextScope(context))
            {
                // The template decides which workflow the new change runs;
                // StartWorkflowImmediately tells the service whether to start it at creation.
                var createChangeInfo = new ChangeTicketInfo()
                {
                    Template = processor.GetSingleObjectId(ChangeTemplate),
                    StartWorkflowImmediately = StartWorkflowImmediately
                };

                // Called after Template and StartWorkflowImmediately are set, so shared task
                // fields are added to them.
                FillTaskInfo(createChangeInfo, processor, context);
                Guid changeId = context.GetExtension<IExtensionExecutor>().Execute<Svc.IChangeService, Guid>(svc => svc.Create(createChangeInfo));

                // The new change is linked as a child of the current object under this fixed
                // relation Guid, the automatic parent link.
                AddChildObjectReference(context, new[] { changeId }, new Guid("036888d0-7e44-4e0b-8572-f53e76d10826"), true);

                // The output is set last, so a failed create or link leaves Change unset.
                Change.Set(context, changeId);
            }
        }
    }
}
