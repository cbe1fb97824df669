using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using Valnonex.ServiceRepository.Contracts.Components.PowerShell;

namespace Valnonex.Workflows.Activities.PowerShell
{
    /// <summary>
    /// This class provides implementation of <see cref="IAsyncResult" /> for actions
    /// when PowerShell scripts must be executed asynchronously
    /// </summary>
    internal abstract class BasePowerShellAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Created lazily by ErrorRecords, so reading that property never returns null.
        /// </summary>
        private Collection<ErrorRecord> _errorRecords;

        /// <summary>
        /// IsCompleted is set only in the constructor and stays false; callers should wait on
        /// AsyncWaitHandle or use Callback.
        /// </summary>
        public bool IsCompleted { get; }
        public WaitHandle AsyncWaitHandle { get; set; }
        public object AsyncState { get; }
        public bool CompletedSynchronously { get; }
        public AsyncCallback Callback { get; }
        public Collection<ErrorRecord> ErrorRecords => _errorRecords ?? (_errorRecords = new Collection<ErrorRecord>());
        public Exception Exception { get; set; }
        public InvokePowerShellResult PowerShellResult { get; set; }
        protected InvokePowerShell PowerShellRequest { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callback"><see cref="AsyncCallback" /> which is called when script is completed</param>
        /// <param name="asyncState">Any arbitrary state object to pass to the callback</param>
        protected BasePowerShellAsyncResult(AsyncCallback callback, object asyncState)
        {
            // The handle is auto-reset, so one Set releases a single waiter and then resets.
            AsyncWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            IsCompleted = false;
            AsyncState = asyncState;
            CompletedSynchronously = false;
            Callback = callback;
        }

        /// <summary>
        /// Moves error records from <see cref="Pipeline"/> to <see cref="ErrorRecords" />
        /// </summary>
        /// <param name="pipeline">PowerShell <see cref="Pipeline"/></param>
        protected virtual void ReadErrorRecords(Pipeline pipeline)
        {
            // Drains the pipeline error stream; a record whose base object is not an ErrorRecord
            // is added as null.
            Collection<object> psObjects = pipeline.Error.ReadToEnd();
            if (psObjects.Count == 0)
            {
                return;
            }
            foreach (PSObject psObject in psObjects)
            {
                var errorRecord = psObject.BaseObject as ErrorRecord;
                ErrorRecords.Add(errorRecord);
            }
        }
    }
}
