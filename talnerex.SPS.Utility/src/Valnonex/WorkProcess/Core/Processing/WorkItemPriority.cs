namespace Valnonex.WorkProcess.Core.Processing
{
    /// <summary>
    /// Order in which a work queue takes its waiting items: higher first, equal ones in the
    /// order they were added.
    /// </summary>
    public enum WorkItemPriority
    {
        Low = 0,
        Normal = 1,
        High = 2
    }
}
