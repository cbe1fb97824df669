/*
 * Adds a non-blocking mutex attempt that also counts an abandoned mutex as acquired.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.Helper
{
    [ExcludeFromCodeCoverage]
    internal static class ThreadingHelper
    {
        /// <summary>
        /// Tries the mutex without waiting and returns at once.
        /// </summary>
        public static bool TryEnterMutex(this Mutex mutex)
        {
            var haveLock = false;
            try
            {
                // A timeout of zero polls without blocking.
                haveLock = mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this wait, so a true result obliges the
                // caller to release it.
                haveLock = true;
            }
            return haveLock;
        }
    }
}
