/*
 * Worker pool that overrides Process to run each work item callback on a newly created thread,
 * passing null as the callback state. Run rejects a null callback before any thread starts, and
 * Start casts the thread argument back to a WaitCallback. The threads are created with default
 * settings, so they are foreground threads.
 */
namespace talnerex.LicenseManager.BizLogic.Processing
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Valnonex.WorkProcess.Core.Processing;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    class LongRunningProcessQueue : ProcessQueue
    {
        protected override void Process(WaitCallback workItem)
        {
            WorkItemThread.Run(workItem);
        }

        [ExcludeFromCodeCoverage]
        private class WorkItemThread
        {
            private static void Start(object workItemProcess)
            {
                var process = (WaitCallback)workItemProcess;
                process(null);
            }

            internal static void Run(WaitCallback workItem)
            {
                // Checked here because a null callback would otherwise fail only later, on the new
                // thread, inside Start.
                if (workItem == null) throw new ArgumentNullException("workItem");

                var workItemThread = new Thread(Start);
                workItemThread.Start(workItem);
            }
        }
    }
}
