using System;

namespace Valnonex.Empirum.Api.Service
{
    /// <summary>
    /// State of a task on the deployment server as IServiceWrapperCore.GetTaskStatus hands it out.
    /// </summary>
    public class ServiceTaskStatus
    {
        public ServiceTaskStatus(string errorText, DateTime finishTime, TaskStatus status)
        {
            ErrorText = errorText;
            FinishTime = finishTime;
            Status = status;
        }

        public string ErrorText { get; private set; }
        public DateTime FinishTime { get; private set; }
        public TaskStatus Status { get; private set; }
    }
}
