using System.Activities;
using System.ComponentModel;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Svc = Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Update a Change object with data from arguments.
    /// Allows to update status, journal entry, notification flags and the task-specific fields.
    /// </summary>
    /// <userdoc>
    /// A workflow for Change must contain a single Update Change activity.
    /// It can be started from any workflow start workflow activity. This change should be specified into the Input group of Change ID field.
    /// </userdoc>
    public class UpdateChange : ChangeOperationActivity
    {
        /// <summary>
        /// Gets or sets the journal entry resource descriptor.
        /// </summary>
        /// <value>The journal entry.</value>
        [Category("Add Journal Entry"), DisplayName("Journal Entry")]
        public Common.Data.ResourceDescriptor JournalEntry { get; set; }


        /// <summary>
        /// Controls whether the journal entry written by this activity is shown to end users in the
        /// Portal; the constructor defaults it to No.
        /// </summary>
        [Category("Add Journal Entry"), DisplayName("Visible in Portal")]
        public YesNo JournalEntryVisibleInPortal { get; set; }

        /// <summary>
        /// Gets or sets the status pickup reference.
        /// </summary>
        /// <value>The status.</value>
        [Category("Properties")]
        public Common.Data.PickupReference Status { get; set; }

        /// <summary>
        /// Required: the activity updates exactly one change, resolved from this reference when it
        /// runs.
        /// </summary>
        [Category("Input")]
        [RequiredArgument]
        [DisplayName("Change ID")]
        public Common.Data.ObjectReference Change { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateChange"/> class.
        /// </summary>
        public UpdateChange()
        {
            DisplayName = "Update Change";
            JournalEntryVisibleInPortal = YesNo.No;
            // UNDEFINED leaves the notification flags to FillTaskInfo and the service rather than
            // forcing them on or off.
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
            // Reads and the service call run inside one context scope, so the reference lookups
            // and the update share the same workflow context.
            using (ext.CreateContextScope(context))
            {
                // A missing Status maps to -1, which the service reads as "keep current state", so
                // leaving Status empty never resets the change's state.
                UpdateChangeInfo updateChangeInfo = new UpdateChangeInfo()
                                                       {
                                                           Id = processor.GetSingleObjectId(Change),
                                                           State = processor.GetPickupValue(Status) ?? -1,   // -1 == No Change
                                                           JournalEntry = processor.GenerateStringFromResourceDescriptor(JournalEntry, "JournalEntry", false),
                                                           JournalEntryVisibleInPortal = (JournalEntryVisibleInPortal == YesNo.Yes)
                                                       };

                // Runs after the object initializer, so shared task fields fill in on top of Id,
                // State and journal values already set.
                FillTaskInfo(updateChangeInfo, processor, context);
                context.GetExtension<IExtensionExecutor>().Execute<Svc.IChangeService>(svc => svc.Update(updateChangeInfo));
            }
        }
    }
}
