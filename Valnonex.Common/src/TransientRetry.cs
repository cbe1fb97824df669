/*
 * Runs a database action and, when it fails with a DbException whose error codes count as
 * transient, sleeps and runs it again up to a configured count. Get() creates an instance with no
 * retries, Retry() or RetryWithDelay() sets the count and the delay in seconds, and
 * IgnoreDeadLock() stops code 1205 from counting as transient. Sync calls mark the thread with a
 * thread-static flag and async calls mark the async flow with an AsyncLocal flag. While either
 * flag is set, a nested Execute or ExecuteAsync runs its action once, leaving retries to the
 * outermost call.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Valnonex.DataLayer.Common;

// ReSharper disable once CheckNamespace
namespace Valnonex.Common
{
    /// <summary>
    /// Adds retry capability
    /// </summary>
    public class TransientRetry
    {
        #region Fields

        /// <summary>
        /// Set only by the outermost synchronous loop and cleared in that loop's finally. Because
        /// it is ThreadStatic, nested calls on the same thread see it.
        /// </summary>
        [ThreadStatic]
        private static string _isActive;

        /// <summary>
        /// Marks an active async retry loop; it follows the async flow across threads.
        /// </summary>
        private static readonly AsyncLocal<string> _isActiveAsync = new AsyncLocal<string>();

        /// <summary>
        /// Maps the retry number (1 for the first retry) to a delay in seconds. It stays null until
        /// Retry() or RetryWithDelay() supplies a function.
        /// </summary>
        private Func<int, int> _retryDelay;
        /// <summary>
        /// Number of retries after the first attempt. It is 0 after Get(), so the first transient
        /// failure is rethrown.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// Upper bound, in seconds, on any single wait, applied after _retryDelay is evaluated.
        /// </summary>
        private const int MaxDelay = 240;
        /// <summary>
        /// When set, ShouldRetry returns false for code 1205 instead of true.
        /// </summary>
        private bool _ignoreDeadLock = false;

        #endregion

        #region Factory

        /// <summary>
        /// Fresh instance with no retries configured; chain Retry() or RetryWithDelay() to turn
        /// them on.
        /// </summary>
        public static TransientRetry Get() => new TransientRetry();

        #endregion

        public TransientRetry IgnoreDeadLock()
        {
            _ignoreDeadLock = true;

            return this;
        }

        /// <summary>
        /// Six retries with delays of 3 + 2^n seconds: 5, 7, 11, 19, 35 and 67 for n = 1 to 6. That
        /// is 144 seconds of waiting at most, and no single delay reaches MaxDelay.
        /// </summary>
        public TransientRetry Retry()
        {
            _retryCount = 6;
            _retryDelay = retry => 3 + (int)Math.Pow(2, retry);

            return this;
        }

        public TransientRetry RetryWithDelay(int retryCount, Func<int, int> retryDelay = null)
        {
            // A null retryDelay keeps whatever delay function an earlier Retry() or
            // RetryWithDelay() call set.
            _retryDelay = retryDelay ?? _retryDelay;
            _retryCount = retryCount;

            return this;
        }

        #region Exec
        #region sync

        public void Execute(Action retryAction)
        {
            Execute(true, retryAction);
        }

        /// <summary>
        /// A false retryCondition runs the action exactly once and lets any exception propagate.
        /// </summary>
        public void Execute(bool retryCondition, Action retryAction)
        {
            Guard.NullArgument(retryAction, nameof(retryAction));

            // currently active retry action when we are already in a retry loop, don't re-retry this time.
            if (!retryCondition || _isActive != null || _isActiveAsync.Value != null)
            {
                // The outer loop already retries the whole block. With Retry() on both levels,
                // retrying here as well would allow up to 7 × 7 = 49 attempts.
                retryAction();
                return;
            }

            try
            {
                int count = 0;
                // The flag is set inside the try so the finally clears it on success, on rethrow
                // and on any exception that is not a DbException. Nested calls never reach this
                // point, so they cannot clear the outer flag.
                _isActive = "active";

                // ReSharper disable once InfiniteLoopStatement
                while (true)
                {
                    try
                    {
                        retryAction();

                        return;
                    }
                    catch (DbException ex) // I saw timeouts in args of SqlException
                    {
                        // count holds the retries already made, so with _retryCount 6 the seventh
                        // failure rethrows. A code that ShouldRetry does not accept rethrows at
                        // once, and exceptions other than DbException are never caught here.
                        if (count >= _retryCount || !ShouldRetry(ex))
                        {
                            throw;
                        }

                        count++;

                        // calculate delay, but cap it at MaxDelay seconds (since it's a mathematical delay value)
                        var calculatedDelay = this._retryDelay(count);
                        // With a custom delay of retry => 100 * retry, the third retry computes
                        // 300 and waits 240 seconds.
                        var delay = (calculatedDelay > MaxDelay ? MaxDelay : calculatedDelay);

                        Thread.Sleep(TimeSpan.FromSeconds(delay));

                        // continue, retry is triggered in next iteration!
                    }
                }
            }
            finally
            {
                // Cleared even on failure, so the next call on this thread starts its own loop
                // instead of being treated as nested.
                _isActive = null;
            }
        }

        #endregion
        #region async

        public Task ExecuteAsync(Func<Task> retryFunction)
        {
            return ExecuteAsync(true, retryFunction);
        }

        public async Task ExecuteAsync(bool retryCondition, Func<Task> retryFunction)
        {
            Guard.NullArgument(retryFunction, nameof(retryFunction));

            // currently active retry action when we are already in a retry loop, don't re-retry this time.
            if (!retryCondition || _isActive != null || _isActiveAsync.Value != null)
            {
                await retryFunction();
                return;
            }

            try
            {
                int count = 0;
                // The AsyncLocal value flows into retryFunction and into everything it awaits,
                // even after continuations move to other threads, where the thread-static flag
                // would not follow.
                _isActiveAsync.Value = "active";

                while (true)
                {
                    try
                    {
                        await retryFunction();

                        return;
                    }
                    catch (DbException ex) // I saw timeouts in args of SqlException
                    {
                        if (count >= _retryCount || !ShouldRetry(ex))
                        {
                            throw;
                        }

                        count++;

                        // calculate delay, but cap it at MaxDelay seconds (since it's a mathematical delay value)
                        var calculatedDelay = this._retryDelay(count);
                        var delay = (calculatedDelay > MaxDelay ? MaxDelay : calculatedDelay);

                        // Unlike the sync path, this waits without holding a thread.
                        await Task.Delay(TimeSpan.FromSeconds(delay));

                        // continue, retry is triggered in next iteration!
                    }
                }
            }
            finally
            {
                // Clears the flag for this flow. A value set inside an async method does not flow
                // back to its caller, so the caller's own checks are not affected.
                _isActiveAsync.Value = null;
            }
        }

        #endregion
        #region sync with return value

        public T Execute<T>(Func<T> retryFunction)
        {
            return Execute(true, retryFunction);
        }

        /// <summary>
        /// Runs retryFunction through the void overload, so the same nesting and retry rules apply.
        /// </summary>
        public T Execute<T>(bool retryCondition, Func<T> retryFunction)
        {
            var result = default(T);

            Execute(retryCondition, () =>
            {
                // Captured local. Only a successful attempt assigns it and leaves the loop, so the
                // value returned comes from that attempt.
                result = retryFunction();
            });

            // If retryFunction keeps failing, the exception propagates and this line is never
            // reached, so a failure never returns default(T).
            return result;
        }

        #endregion
        #region async with return value

        public Task<T> ExecuteAsync<T>(Func<Task<T>> retryFunction)
        {
            return ExecuteAsync(true, retryFunction);
        }

        public async Task<T> ExecuteAsync<T>(bool retryCondition, Func<Task<T>> retryFunction)
        {
            var result = default(T);

            await ExecuteAsync(retryCondition, async () =>
            {
                result = await retryFunction();
            });

            return result;
        }

        #endregion
        #endregion Exec

        /// <summary>
        /// Decides whether a caught DbException is transient by scanning its error codes in order.
        /// The first listed code settles the answer, and a code that is not listed is skipped.
        /// </summary>
        private bool ShouldRetry(DbException sqlException)
        {
            // GetDbErrors comes from Valnonex.DataLayer.Common. An exception that yields no codes
            // leads to false, and the caller rethrows it.
            var errors = sqlException.GetDbErrors();

            foreach (var error in errors)
            {
                switch (error)
                {
                    // Any code in this group makes the exception retryable at once, whatever the
                    // remaining codes are.
                    case 1215:
                    case 1216:
                    case 1221:
                    case 1222:
                    case 1232:
                    case 1404:
                    case 1413:
                    case 1421:
                    case 1438:
                    case 1532:
                    case 1533:
                    case 1534:
                    case 1535:
                    case 1807:
                    case 2021:
                    case 2816:
                    case 3429:
                    case 3635:
                    case 3935:
                    case 3941:
                    case 3947:
                    case 3948:
                    case 3950:
                    case 3953:
                    case 3957:
                    case 3960:
                    case 3961:
                    case 3966:
                    case 3980:
                    case 4060:
                    case 4117:
                    case 4184:
                    case 4221:
                    case 5280:
                    case 5529:
                    case 6292:
                    case 7951:
                    case 8628:
                    case 8645:
                    case 8651:
                    case 9020:
                    case 9515:
                    case 9985:
                    case 10053:
                    case 10054:
                    case 10060:
                    case 10922:
                    case 10928:
                    case 10929:
                    case 10930:
                    case 10936:
                    case 11001:
                    case 11539:
                    case 14355:
                    case 14817:
                    case 14868:
                    case 14906:
                    case 16528:
                    case 16554:
                    case 16555:
                    case 17065:
                    case 17066:
                    case 17067:
                    case 17197:
                    case 17889:
                    case 18401:
                    case 18858:
                    case 19413:
                    case 19416:
                    case 19494:
                    case 20041:
                    case 21503:
                    case 22225:
                    case 22226:
                    case 22335:
                    case 22353:
                    case 22355:
                    case 22358:
                    case 22427:
                    case 22430:
                    case 22491:
                    case 22493:
                    case 22498:
                    case 22754:
                    case 22758:
                    case 22759:
                    case 22760:
                    case 22984:
                    case 25003:
                    case 25738:
                    case 25740:
                    case 30080:
                    case 30085:
                    case 33123:
                    case 35216:
                    case 35218:
                    case 35256:
                    case 35293:
                    case 37202:
                    case 37327:
                    case 39025:
                    case 39108:
                    case 39110:
                    case 39151:
                    case 39152:
                    case 40106:
                    case 40143:
                    case 40189:
                    case 40197:
                    case 40501:
                    case 40540:
                    case 40613:
                    case 40623:
                    case 40642:
                    case 40648:
                    case 40671:
                    case 40675:
                    case 40890:
                    case 40903:
                    case 40918:
                    case 40938:
                    case 41301:
                    case 41302:
                    case 41305:
                    case 41325:
                    case 41339:
                    case 41383:
                    case 41614:
                    case 41619:
                    case 41640:
                    case 41700:
                    case 41701:
                    case 41823:
                    case 41839:
                    case 41840:
                    case 42029:
                    case 42108:
                    case 42109:
                    case 45153:
                    case 45156:
                    case 45157:
                    case 45161:
                    case 45179:
                    case 45182:
                    case 45319:
                    case 45547:
                    case 47132:
                    case 47137:
                    case 47139:
                    case 49510:
                    case 49802:
                    case 49918:
                    case 49919:
                    case 49920:
                    case 49977:
                    case 49983:
                    return true;

                    // deadlock not customer related
                    case 1205:

                        // This is the only case that depends on configuration. After
                        // IgnoreDeadLock() it returns false and ends the scan, even if a later
                        // code would have matched.
                        return !_ignoreDeadLock;

                    case 233:
                    case 539:
                    case 601:
                    case 615:
                    case 617:
                    case 669:
                    case 921:
                    case 926:
                    case 927:
                    case 941:
                    case 952:
                    case 982:
                    case 988:
                    case 997:
                    case 1203:
                    case 1204:

                        return true;

                    // server uncontactable 
                    case 203:
                        // be careful not to mask legitimate failures by accidentally covering a different message, try to use the more specific InnerException message
                        if (sqlException.InnerException is System.ComponentModel.Win32Exception)
                        {
                            // The check is on the exception's own InnerException, not on this
                            // particular error, so it gives the same answer for every 203 in the
                            // list.
                            return true;
                        }

                        // Without that inner exception, 203 decides nothing and the scan moves on
                        // to the next code.
                        break;

                    // server not responding
                    case 20:
                    // A transport-level error has occurred when sending the request to the server. (provider: TCP Provider, error: 0 - The specified network name is no longer available.)
                    case 64:
                    // occasional error
                    case 121:

                        return true;
                }
            }

            // Reached when no code matched, including when every 203 found had no Win32Exception
            // as the inner exception.
            return false;
        }
    }
}
