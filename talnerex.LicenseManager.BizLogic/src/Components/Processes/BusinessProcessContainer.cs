/*
 * Base for background business processes. Execute and Recover run the subclass's work only while
 * ConfigHelper.EnableLongRunningPocesses is set, and otherwise log why they skipped it. Recovery
 * defaults to a normal run, and TryEnterMutex lets subclasses take a named lock without blocking.
 */
using System.Threading;
using talnerex.SPS.Instrumentation;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public abstract class BusinessProcessContainer
    {
        public void Execute()
        {
            if (CheckEnableLongRunningPocesses())
            {
                ExecuteProcess();
            }
        }

        private bool CheckEnableLongRunningPocesses()
        {
            if (ConfigHelper.EnableLongRunningPocesses)
            {
                return true;
            }
            LogHelper.Log.Info("Unable to run process '{0}' because long-running processes are disabled. See 'talnerex.LicenseManager-disableLCM' setting in SPS.config.", GetType().Name);
            return false;
        }

        /// <summary>
        /// Override only when recovery needs different work than a regular run.
        /// </summary>
        protected virtual void RecoveryProcess() => ExecuteProcess();
        public virtual void Recover()
        {
            if (CheckEnableLongRunningPocesses())
            {
                RecoveryProcess();
            }
        }

        /// <summary>
        /// With the default timeout of 0 this polls once and returns at once. A true result means
        /// the caller now owns the mutex and must release it.
        /// </summary>
        protected static bool TryEnterMutex(Mutex mutex, int timeout = 0)
        {
            bool waitResult;
            try
            {
                waitResult = mutex.WaitOne(timeout, exitContext: false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by the waiting thread, so it counts as
                // entered.
                waitResult = true;
            }
            return waitResult;
        }

        protected abstract void ExecuteProcess();
    }
}
