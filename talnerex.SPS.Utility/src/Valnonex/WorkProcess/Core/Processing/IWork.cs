namespace Valnonex.WorkProcess.Core.Processing
{
    /// <summary>
    /// One piece of work that a work item runs (a work descriptor).
    /// </summary>
    public interface IWork
    {
        void Perform();
    }
}
