namespace Valnonex.WorkProcess.Core.Persistance
{
    /// <summary>
    /// State of a stored work item; 2 = processed (queries elsewhere look for State NOT IN (2)).
    /// </summary>
    public enum WorkItemState
    {
        Waiting = 0,
        Running = 1,
        Processed = 2
    }
}
