using System;
using talnerex.ServiceManager.Common.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// A task a workflow created and waits on; it is a task of the task type, handled with the
    /// operations of ActivityBase (closing it sets the closed date and state).
    /// </summary>
    public class ActivityWorkflowTask : ActivityBase
    {
        public ActivityWorkflowTask(Guid objectId)
            : base(objectId, ActivityObjectType.WorkflowTask)
        {
        }

        public override Guid TypeId => SVMConst.TaskTypeId;
    }
}
