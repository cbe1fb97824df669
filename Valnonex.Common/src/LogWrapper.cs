/*
 * Adapts a Valnonex.Common log to the hosting contract's log interface: every level flag and every
 * Trace through Fatal overload forwards unchanged to the wrapped Log. Register hands that same
 * wrapped log to a dependency container as its ILog instance, so the container receives the
 * original log, not this adapter.
 */
using System;

using Valnonex.Hosting.Contracts;

namespace Valnonex.Common
{
    /// <summary>
    /// Log implementation for Hosting.Contracts.Log.ILog, wraps a common log
    /// </summary>
    internal class LogWrapper : Valnonex.Hosting.Contracts.Log.ILog
    {
        /// <summary>
        /// The wrapped log. It is set once in the constructor and never replaced.
        /// </summary>
        public ILog Log { get; }

        /// <summary>
        /// log must not be null: it is stored without a check and every member below dereferences
        /// it.
        /// </summary>
        public LogWrapper(ILog log) => Log = log;

        #region ILog Members

        /// <summary>
        /// Level flags are read from the wrapped log on every access rather than copied at
        /// construction.
        /// </summary>
        public bool IsTraceEnabled => Log.IsTraceEnabled;
        public void Trace(string message, params object[] arguments)
            => Log.Trace(message, arguments);
        public void Trace(string message, Exception exception, params object[] arguments)
            => Log.Trace(message, exception, arguments);

        public bool IsDebugEnabled => Log.IsDebugEnabled;
        public void Debug(string message, params object[] arguments)
            => Log.Debug(message, arguments);
        public void Debug(string message, Exception exception, params object[] arguments)
            => Log.Debug(message, exception, arguments);

        public bool IsInfoEnabled => Log.IsInfoEnabled;
        public void Info(string message, params object[] arguments)
            => Log.Info(message, arguments);
        public void Info(string message, Exception exception, params object[] arguments)
            => Log.Info(message, exception, arguments);

        public bool IsWarnEnabled => Log.IsWarnEnabled;
        public void Warning(string message, params object[] arguments)
            => Log.Warning(message, arguments);
        public void Warning(string message, Exception exception, params object[] arguments)
            => Log.Warning(message, exception, arguments);

        public bool IsErrorEnabled => Log.IsErrorEnabled;
        public void Error(string message, params object[] arguments)
            => Log.Error(message, arguments);
        public void Error(string message, Exception exception, params object[] arguments)
            => Log.Error(message, exception, arguments);

        public bool IsFatalEnabled => Log.IsFatalEnabled;
        public void Fatal(string message, params object[] arguments)
            => Log.Fatal(message, arguments);
        public void Fatal(string message, Exception exception, params object[] arguments)
            => Log.Fatal(message, exception, arguments);

        #endregion ILog Members

        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterInstance<ILog>(Log);
        }
    }
}
