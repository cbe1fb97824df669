/*
 * Abstract base for ticket-creating activities that adds a task type and a priority chosen from
 * pickup lists. Its FillTaskInfo override copies each pickup value that resolves into the ticket
 * info, leaves the field untouched when it does not, and then calls the base class to fill the
 * rest.
 */
using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;

namespace Valnonex.Workflows.Activities
{
    public abstract class TaskOperationActivity : CreateTicketActivity
    {
        [Category("Properties")]
        [DisplayName("Type of Task")]
        public PickupReference TaskType { get; set; }

        [Category("Properties")]
        public PickupReference Priority { get; set; }


        protected override void FillTaskInfo(TicketBaseInfo taskInfo, ObjectReferenceProcessor processor, ActivityContext context)
        {
            var priorityValue = processor.GetPickupValue(Priority);
            if (priorityValue!=null)
            taskInfo.Priority = priorityValue.Value;

            var taskTypeValue = processor.GetPickupValue(TaskType);
            if (taskTypeValue != null)
                taskInfo.TaskType = taskTypeValue.Value;

            base.FillTaskInfo(taskInfo, processor, context);
        }
    }
}
