/*
 * Exposes task ticket operations through ITaskService by passing each call to a single Task
 * component built in the constructor. Only Close runs inside an SpsBizLogicSecurityContext; Create
 * and Update call the component directly.
 */
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.SPS.Security;

namespace Valnonex.ServiceManager.BizLogic.Services
{
  public class TaskService : ITaskService
  {
    /// <summary>
    /// Task here is the component from BizLogic.Components; System.Threading.Tasks is not imported.
    /// </summary>
    protected Task TaskComponent { get; private set; }

    public TaskService()
    {
      TaskComponent = new Task();
    }

    public System.Guid[] Close(CloseTicketInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return TaskComponent.Close(info);
      }
    }

    public System.Guid Create(CreateTaskInfo info)
    {
      return TaskComponent.Create(info);
    }

    public void Update(UpdateTaskInfo info)
    {
      TaskComponent.Update(info);
    }
  }
}
