/*
 * Runs a PowerShell request through a remote service manager and reports the outcome through the
 * base class's wait handle, callback and error collection. The constructor sends the request at
 * once. A completed reply, an exception or any error records end the operation. A reply that
 * carries an operation ID is instead polled until one of those outcomes appears. Each ending path
 * calls Complete, which signals the handle and then runs the callback.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;
using Valnonex.ServiceRepository.Contracts.Components.PowerShell;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities.PowerShell
{
    internal class WebApiInvokerAsyncResult : BasePowerShellAsyncResult
    {
        public WebApiInvokerAsyncResult(IExtensionExecutor executor, InvokePowerShell invokePowerShell, AsyncCallback callback, object asyncState)
            : base(callback, asyncState)
        {
            PowerShellRequest = invokePowerShell;
            // The service call runs synchronously inside the constructor, so the object has either
            // finished or is polling before the caller receives it.
            var invokeResult = executor.Execute<IPowerShellManager, InvokePowerShellResult>(svc => svc.InvokePowerShell(invokePowerShell));
            if (invokeResult.Completed)
            {
                PowerShellResult = invokeResult;
                Complete();
                return;
            }
            // A failed reply still ends the operation: the exception and any error records are
            // copied here, and PowerShellResult stays unset.
            if (invokeResult.Exception != null || invokeResult.ErrorRecords?.Count > 0)
            {
                Exception = invokeResult.Exception;
                if(invokeResult.ErrorRecords?.Count > 0)
                {
                    foreach (var errorRecord in invokeResult.ErrorRecords)
                    {
                        ErrorRecords.Add(errorRecord);
                    }
                }
                Complete();
                return;
            }

            // If there is no operation ID, the request is completed at once with no result.
            if(invokeResult.OperationId!=Guid.Empty)
            {
                WaitPowerShellResult(executor, invokeResult.OperationId);
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// The handle is set before the callback runs, so a callback that waits on it does not
        /// block; the cast relies on the base constructor having created an EventWaitHandle.
        /// </summary>
        void Complete()
        {
            ((EventWaitHandle)AsyncWaitHandle).Set();
            Callback?.Invoke(this);
        }

        public void WaitPowerShellResult(IExtensionExecutor executor,Guid operationId)
        { 
            // Each poll waits ten seconds before asking the service for the result of the
            // operation ID.
            Task.Delay(10000).Wait();

            // task.Result blocks until the service call returns; its outcomes are handled as in
            // the constructor: completed, failed, or still running.
            var task = new Task<InvokePowerShellResult>(() => executor.Execute<IPowerShellManager, InvokePowerShellResult>(svc => svc.GetPowerShellResult(operationId)));
            task.Start();
            if(task.Result.Completed)
            {
                PowerShellResult = task.Result;
                Complete();
                return;
            }
            if (task.Result.Exception != null || task.Result.ErrorRecords?.Count > 0)
            {
                Exception = task.Result.Exception;
                if (task.Result.ErrorRecords?.Count > 0)
                {
                    foreach (var errorRecord in task.Result.ErrorRecords)
                    {
                        ErrorRecords.Add(errorRecord);
                    }
                }
                Complete();
                return;
            }
            // Still running: the method calls itself to poll again, so the calling thread stays
            // here until the service reports completion or failure.
            WaitPowerShellResult(executor, operationId);
        }
    }
}
