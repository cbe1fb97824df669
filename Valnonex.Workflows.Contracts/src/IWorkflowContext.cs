using System;
using System.Security.Principal;

namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Represent a workflow context settings
    /// </summary>
    public interface IWorkflowContext
    {
        /// <summary>
        /// Provide principal for invoking several parts in the local context
        /// </summary>
        IPrincipal Principal { get; }

        /// <summary>
        /// Provide information about parent process id
        /// </summary>
        Guid ParentProcessId { get; set;  }

        /// <summary>
        /// Get or Set a culture name for current context
        /// </summary>
        string CultureName { get; set; }

        /// <summary>
        /// Get or set the reference objects for the instance
        /// </summary>
        IObjectReference[] RelatedObjects { get; set; }

        /// <summary>
        /// Get or set input arguments for the instance
        /// </summary>
        IWorkflowArgument[] InputArguments { get; set; }
    }
}
