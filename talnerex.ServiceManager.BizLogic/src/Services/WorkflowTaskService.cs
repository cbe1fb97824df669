/*
 * Closes workflow tasks one by one in array order, making a new ActivityWorkflowTask for each ID;
 * an exception on any task stops the loop, and later tasks stay open.
 */
using System;

using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.ServiceManager.BizLogic.Components;

namespace talnerex.ServiceManager.BizLogic.Services
{
    public class WorkflowTaskService : IWorkflowTaskService
    {
        public void Close(Guid[] taskIds)
        {
            for (int i = 0; i < taskIds.Length; i++)
            {
                var tac = new ActivityWorkflowTask(taskIds[i]);
                tac.Close();
            }
        }
    }
}
