/*
 * Implements the program's ILog on top of a single NLog Logger. Each method forwards to the Logger
 * method of the same level, with Warning mapped to NLog's Warn, and each Is...Enabled property
 * reads the Logger's matching flag on every access.
 */
using System;

using NLog;

namespace Valnonex.Common
{
    public sealed class NLogLogger : ILog
    {
        private readonly Logger _logger;

        public NLogLogger(Logger logger)
        {
            // Guard throws ArgumentNullException for a null logger, so every later call can use
            // _logger without a check.
            _logger = Guard.NullArgument(logger, nameof(logger));
        }

        public void Trace(string message, params object[] arguments)
        {
            _logger.Trace(message, arguments);
        }

        public void Trace(string message, Exception exception, params object[] arguments)
        {
            // NLog takes the exception first and the format string second, so each overload with
            // an exception swaps the order that the ILog signature uses.
            _logger.Trace(exception, message, arguments);
        }

        public void Debug(string message, params object[] arguments)
        {
            _logger.Debug(message, arguments);
        }

        public void Debug(string message, Exception exception, params object[] arguments)
        {
            _logger.Debug(exception, message, arguments);
        }

        public void Info(string message, params object[] arguments)
        {
            _logger.Info(message, arguments);
        }

        public void Info(string message, Exception exception, params object[] arguments)
        {
            _logger.Info(exception, message, arguments);
        }

        public void Warning(string message, params object[] arguments)
        {
            _logger.Warn(message, arguments);
        }

        public void Warning(string message, Exception exception, params object[] arguments)
        {
            _logger.Warn(exception, message, arguments);
        }

        public void Error(string message, params object[] arguments)
        {
            _logger.Error(message, arguments);
        }

        public void Error(string message, Exception exception, params object[] arguments)
        {
            _logger.Error(exception, message, arguments);
        }

        public void Fatal(string message, params object[] arguments)
        {
            _logger.Fatal(message, arguments);
        }

        public void Fatal(string message, Exception exception, params object[] arguments)
        {
            _logger.Fatal(exception, message, arguments);
        }

        /// <summary>
        /// These flags follow NLog's current rules for this logger, so they change when the logging
        /// configuration is reloaded or changed.
        /// </summary>
        public bool IsTraceEnabled => _logger.IsTraceEnabled;
        public bool IsDebugEnabled => _logger.IsDebugEnabled;
        public bool IsInfoEnabled => _logger.IsInfoEnabled;
        public bool IsWarnEnabled => _logger.IsWarnEnabled;
        public bool IsErrorEnabled => _logger.IsErrorEnabled;
        public bool IsFatalEnabled => _logger.IsFatalEnabled;
    }
}
