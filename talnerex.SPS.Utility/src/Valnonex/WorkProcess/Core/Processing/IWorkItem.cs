using System;

namespace Valnonex.WorkProcess.Core.Processing
{
    /// <summary>
    /// An item of a <see cref="WorkQueue"/>.
    /// </summary>
    public interface IWorkItem
    {
        Guid Id { get; }

        string Name { get; set; }

        WorkItemPriority Priority { get; set; }

        /// <summary>
        /// Long-running items go to a queue of their own.
        /// </summary>
        bool IsLongRunningProcess { get; }

        void Execute();
    }
}
