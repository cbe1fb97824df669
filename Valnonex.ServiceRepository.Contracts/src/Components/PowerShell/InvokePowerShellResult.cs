/*
 * Carries the outcome of a PowerShell invocation: the pipeline output objects, the variables read
 * back, the error records and any exception, tagged with an OperationId.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.PowerShell
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation;

    public class InvokePowerShellResult
    {
        #region Public Properties

        public Guid OperationId { get; set; }

        public Collection<PSObject> PipelineOutput { get; set; }

        public Dictionary<string, object> Variables { get; set; }

        /// <summary>
        /// Completed is a separate flag and is not derived from Exception or ErrorRecords here.
        /// </summary>
        public bool Completed { get; set; }

        public Exception Exception { get; set; }

        public Collection<ErrorRecord> ErrorRecords { get; set; }

        #endregion
    }
}
