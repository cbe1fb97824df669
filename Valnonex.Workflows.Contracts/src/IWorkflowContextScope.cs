using System;

namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Context scope provide custom implementation wrapper of work context of workflow.
    /// </summary>
    public interface IWorkflowContextScope: IDisposable
    {
        /// <summary>
        /// Both members are get-only, so callers can read them but cannot replace them.
        /// </summary>
        IWorkflowContextExtention Extention { get; }

        IWorkflowComponentDescriptor ComponentDescriptor { get; }
    }
}
