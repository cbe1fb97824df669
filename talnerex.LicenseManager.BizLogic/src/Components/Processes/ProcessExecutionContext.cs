/*
 * Runs a caller-supplied action up to MaxAttepts times, three by default, and stops at the first
 * attempt that returns without an exception. Execute rethrows the last failure, while
 * ExecuteWithoutThrowException only logs it; in both, earlier failures are dropped without
 * logging.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public class ProcessExecutionContext
    {
        public delegate void ProcessItem();

        protected int MaxAttepts { get; set; }

        private ProcessExecutionContext()
        {
            MaxAttepts = 3;
        }

        public static ProcessExecutionContext Instance
        {
            get { return SingletonProvider._instance; }
        }

		public void ExecuteWithoutThrowException(ProcessItem process)
		{
			int attempt = 1;
			bool success = false;
			// Example: failures on attempts 1 and 2 followed by success on 3 log nothing. Three
			// failures log only the third exception.
			while (!success && attempt <= MaxAttepts)
			{
				try
				{
					process();
					success = true;
				}
				catch (Exception exception)
				{
					if (attempt >= MaxAttepts)
					{
						LogHelper.Log.Error(exception.Message, exception);
					}
				}
				attempt++;
			}
		}

        public void Execute(ProcessItem process)
        {
            int attempt = 1;
            bool success = false;
            while ((!success) && (attempt <= MaxAttepts))
            {
                try
                {
                    process();
                    success = true;
                }
                catch (Exception e)
                {
                    // The final failure is logged, then rethrown by the bare throw with its
                    // original stack trace.
                    if (attempt >= MaxAttepts)
                    {
                        LogHelper.Log.Error(e.Message, e);
                        throw;
                    }
                }
                attempt++;
            }
        }

        private static class SingletonProvider
        {
            internal static readonly ProcessExecutionContext _instance = new ProcessExecutionContext();
        }
    }
}
