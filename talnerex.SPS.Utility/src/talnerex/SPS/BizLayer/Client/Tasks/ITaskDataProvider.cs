using talnerex.SPS.BizLayer.Client.Tasks.Contexts;

namespace talnerex.SPS.BizLayer.Client.Tasks
{
    /// <summary>
    /// A page or control that hands its data (the selected objects) to the tasks it runs.
    /// </summary>
    public interface ITaskDataProvider
    {
        DataContext DataContext { get; }

        TaskExecutionContext ExecutionContext { get; }
    }
}
