using System;
using Newtonsoft.Json;

namespace Valnonex.Web.UI.Controls.Tasks
{
    /// <summary>The action a task button asked for.</summary>
    public class TaskActionInfo
    {
        public Guid ActionId { get; set; }
    }

    /// <summary>A task the client asked to run: the action and the id of the control (task manager) that runs it.</summary>
    public class ClientTaskInfo
    {
        public TaskActionInfo Info { get; set; }

        public string ControlId { get; set; }

        /// <summary>The user has confirmed the task (asked for by tasks that need confirmation).</summary>
        public bool Confirmed { get; set; }
    }

    public static class TaskExecutionManager
    {
        /// <summary>Reads the action info the client sends with a task request: {"Info":{"ActionId":".."},"ControlId":".."}.</summary>
        public static ClientTaskInfo LoadTaskInfo(string actionInfo)
        {
            if (string.IsNullOrEmpty(actionInfo))
                throw new ArgumentNullException(nameof(actionInfo));
            return JsonConvert.DeserializeObject<ClientTaskInfo>(actionInfo);
        }
    }
}
