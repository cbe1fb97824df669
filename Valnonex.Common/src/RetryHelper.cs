/*
 * Calls a function up to numRetries times, sleeping retryTimeout between failed attempts, and
 * reports only the final failure.
 */
using System;
using System.Threading;

namespace Valnonex.Common
{
    public static class RetryHelper
    {
        public static T Retry<T>(Func<T> method, short numRetries, TimeSpan retryTimeout, Action<Exception> onFailureAction = null, bool throwIfExceeded = false)
        {
            var result = default(T);
            // numRetries counts attempts, not extra tries: 3 means at most three calls and two
            // sleeps, and zero or less returns default(T) without calling method.
            while (numRetries-- > 0)
            {
                try
                {
                    result = method();

                    return result;
                }
                catch (Exception ex)
                {
                    if (numRetries == 0)
                    {
                        onFailureAction?.Invoke(ex);

                        // After the last failure onFailureAction runs first. Then the exception is
                        // rethrown, or default(T) is returned, because a failed call never assigns
                        // result.
                        return throwIfExceeded ? throw ex : result;
                    }
                    else
                    {
                        Thread.Sleep(retryTimeout);
                    }
                }
            }

            return result;
        }
    }
}
