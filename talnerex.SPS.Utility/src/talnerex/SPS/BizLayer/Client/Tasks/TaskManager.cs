using System;
using System.Collections.Concurrent;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;

namespace talnerex.SPS.BizLayer.Client.Tasks
{
    /// <summary>
    /// Runs tasks on the data of pages: holds each data context under an id (passed to the task's page in the
    /// query field DataContextField) until the task's page releases it.
    /// </summary>
    public class TaskManager
    {
        public const string DataContextField = "DataContextID";

        /// <summary>The class whose records are the tasks.</summary>
        private const string ActionClassName = "SPSActionClassBase";

        private static readonly TaskManager _instance = new TaskManager();

        private readonly ConcurrentDictionary<Guid, DataContext> _contexts = new ConcurrentDictionary<Guid, DataContext>();

        private readonly ConcurrentDictionary<Guid, TaskInfo> _tasks = new ConcurrentDictionary<Guid, TaskInfo>();

        public static TaskManager Instance => _instance;

        /// <summary>Makes a task known under its id.</summary>
        public void RegisterTask(TaskInfo task)
        {
            _tasks[task.ID] = task;
        }

        /// <summary>Holds a data context and returns the id under which task pages get it.</summary>
        public Guid HoldContext(DataContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (context.ID == Guid.Empty)
                context.ID = Guid.NewGuid();
            _contexts[context.ID] = context;
            return context.ID;
        }

        /// <summary>The held data context of the id, or null.</summary>
        public DataContext GetContext(Guid contextID)
        {
            DataContext context;
            return _contexts.TryGetValue(contextID, out context) ? context : null;
        }

        public void ReleaseContext(Guid contextID)
        {
            DataContext context;
            _contexts.TryRemove(contextID, out context);
        }

        /// <summary>The task's page reports how the task ended; the result is kept on the held context.</summary>
        public void ReportActionResult(Guid contextID, TaskExecutionResult result)
        {
            DataContext context = GetContext(contextID);
            if (context != null)
                context.ActionResult = result;
        }

        public void ReportActionResult(DataContext context, TaskExecutionResult result)
        {
            if (context != null)
                context.ActionResult = result;
        }

        public TaskResult Execute(Guid taskID, ITaskDataProvider provider, bool confirmed)
        {
            TaskInfo task;
            return Execute(_tasks.TryGetValue(taskID, out task) ? task : LoadTask(taskID), provider, confirmed);
        }

        /// <summary>A task no one registered: the record of the actions class with the id.</summary>
        private static TaskInfo LoadTask(Guid taskID)
        {
            ClassReaderResult record = ClassReader.GetValues(ActionClassName, taskID, "Url, ConfirmationRequired, ConfirmationText");
            if (record == null)
                throw new ArgumentException("Unknown task " + taskID, nameof(taskID));
            return new TaskInfo
            {
                ID = taskID,
                Url = ConvertHelper.ParseString(record["Url"]),
                ConfirmationRequired = ConvertHelper.ParseBool(record["ConfirmationRequired"], false),
                ConfirmationText = ConvertHelper.ParseString(record["ConfirmationText"])
            };
        }

        /// <summary>
        /// Runs the task on the provider's data: a task that needs confirmation asks first; otherwise the
        /// provider's data context is held and the task's url gets its id.
        /// </summary>
        public TaskResult Execute(TaskInfo task, ITaskDataProvider provider, bool confirmed)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            var result = new TaskResult { Task = task };
            if (task.ConfirmationRequired && !confirmed)
            {
                result.ConfirmationRequired = true;
                result.ConfirmationText = task.ConfirmationText;
                return result;
            }
            DataContext context = provider == null ? null : provider.DataContext;
            if (context != null)
                result.ContextID = HoldContext(context);
            result.Url = task.Url;
            if (!string.IsNullOrEmpty(task.Url) && result.ContextID != Guid.Empty)
                result.Url = task.Url + (task.Url.Contains("?") ? "&" : "?") + DataContextField + "=" + result.ContextID;
            return result;
        }
    }
}
