/*
 * Adapts a log4net logger to ILogger. Each level method checks the matching log4net enabled flag
 * before formatting, so a disabled level costs no string formatting. Messages are formatted with
 * the invariant culture, and only when arguments are given. Trace has no log4net counterpart, so
 * it is routed to Debug and shares Debug's flag.
 */
using System;
using System.Globalization;
using log4net;

namespace talnerex.SPS.Instrumentation
{
    /// <summary>
    /// <see cref="ILogger"/> over a log4net logger; log4net has no trace level, trace goes to debug.
    /// </summary>
    internal class Log4NetLogger : ILogger
    {
        /// <summary>
        /// The wrapped log4net logger, as passed in by LoggerManager.GetLog; every call delegates
        /// to it.
        /// </summary>
        private readonly ILog _log;

        public Log4NetLogger(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// With no arguments the message is returned untouched, so a literal such as "{x}" is
        /// logged as it stands instead of making string.Format throw; once arguments are given, any
        /// braces must be valid format items.
        /// </summary>
        private static string Format(string message, object[] arguments)
        {
            return arguments == null || arguments.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, arguments);
        }

        /// <summary>
        /// IsTraceEnabled reports the debug flag, so enabling debug also enables trace output.
        /// </summary>
        public bool IsTraceEnabled => _log.IsDebugEnabled;
        public void Trace(string message, params object[] arguments) { if (_log.IsDebugEnabled) _log.Debug(Format(message, arguments)); }
        public void Trace(string message, Exception exception, params object[] arguments) { if (_log.IsDebugEnabled) _log.Debug(Format(message, arguments), exception); }

        public bool IsDebugEnabled => _log.IsDebugEnabled;
        public void Debug(string message, params object[] arguments) { if (_log.IsDebugEnabled) _log.Debug(Format(message, arguments)); }
        public void Debug(string message, Exception exception, params object[] arguments) { if (_log.IsDebugEnabled) _log.Debug(Format(message, arguments), exception); }

        public bool IsInfoEnabled => _log.IsInfoEnabled;
        public void Info(string message, params object[] arguments) { if (_log.IsInfoEnabled) _log.Info(Format(message, arguments)); }
        public void Info(string message, Exception exception, params object[] arguments) { if (_log.IsInfoEnabled) _log.Info(Format(message, arguments), exception); }

        public bool IsWarnEnabled => _log.IsWarnEnabled;
        /// <summary>
        /// ILogger names this level Warning, while log4net names it Warn.
        /// </summary>
        public void Warning(string message, params object[] arguments) { if (_log.IsWarnEnabled) _log.Warn(Format(message, arguments)); }
        public void Warning(string message, Exception exception, params object[] arguments) { if (_log.IsWarnEnabled) _log.Warn(Format(message, arguments), exception); }

        public bool IsErrorEnabled => _log.IsErrorEnabled;
        public void Error(string message, params object[] arguments) { if (_log.IsErrorEnabled) _log.Error(Format(message, arguments)); }
        public void Error(string message, Exception exception, params object[] arguments) { if (_log.IsErrorEnabled) _log.Error(Format(message, arguments), exception); }

        public bool IsFatalEnabled => _log.IsFatalEnabled;
        public void Fatal(string message, params object[] arguments) { if (_log.IsFatalEnabled) _log.Fatal(Format(message, arguments)); }
        public void Fatal(string message, Exception exception, params object[] arguments) { if (_log.IsFatalEnabled) _log.Fatal(Format(message, arguments), exception); }
    }
}
