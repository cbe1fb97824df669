using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

namespace Valnonex.Contracts.Common.Scripting
{
    /// <summary>
    /// PowerShell script runner.
    /// </summary>
    public interface IPowerShellRunner
    {
        /// <summary>
        /// Runs a provided PowerShell script.
        /// </summary>
        /// <param name="script">Script content.</param>
        /// <param name="parameters">Collection of parameters and values.</param>
        /// <param name="errors">Errors collected.</param>
        /// <param name="warnings">Warnings collected.</param>
        /// <param name="outParameters">Out parameters values.</param>
        object[] RunScriptWithResultAndMessages(string script, IDictionary<string, object> parameters,
            out IList<Exception> errors, out IList<string> warnings, IDictionary<string, object> outParameters);

        /// <summary>
        /// Sets execution context.
        /// </summary>
        /// <param name="runspace"><see cref="Runspace"/>.</param>
        void SetExecutionContext(Runspace runspace);
    }
}
