using System;
using System.Collections.Generic;

namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Use specific extension of workflow engine
    /// </summary>
    public interface IWorkflowContextExtention
    {
        /// <summary>
        /// The id of current process
        /// </summary>
        Guid ProcessId { get; }

        /// <summary>
        /// A descriptor of current workflow
        /// </summary>
        IWorkflowComponentDescriptor ComponentDescriptor { get; }

        /// <summary>
        /// A custom data
        /// </summary>
        IDictionary<string, object> Data { get; }

        /// <summary>
        /// A context of current workflow
        /// </summary>
        IWorkflowContext CurrentContext { get; }
    }
}
