// Stand-in for the Windows PowerShell 5.1 runspace pipeline types, which PowerShellStandard.Library leaves out
// and no registry serves for net48; own code written from its callers (only what they use).
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// A pipeline of commands run in a runspace; its error stream holds the non-terminating errors.
    /// </summary>
    public abstract class Pipeline
    {
        public abstract PipelineReader<object> Error { get; }
    }

    /// <summary>
    /// Reads the objects a pipeline stream has produced.
    /// </summary>
    public abstract class PipelineReader<T>
    {
        public abstract Collection<T> ReadToEnd();
    }
}
