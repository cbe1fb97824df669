/*
 * Implements ILog as a sink that discards everything: every logging method has an empty body and
 * every level flag is false.
 */
using System;

namespace Valnonex.Common
{
    /// <summary>
    /// Does noting, used for general use, i.e. DataLayer
    /// </summary>
    internal sealed class NullLog : ILog
    {
        /// <summary>
        /// The private setters are never called in this class, so each flag keeps its default of
        /// false, and callers that check a flag before logging skip building the message.
        /// </summary>
        public bool IsTraceEnabled { get; private set; }
        /// <summary>
        /// All arguments, null ones included, are ignored, so any call does nothing and never
        /// throws.
        /// </summary>
        public void Trace(string message, params object[] arguments)
        { }
        public void Trace(string message, Exception exception, params object[] arguments)
        { }

        public bool IsDebugEnabled { get; private set; }
        public void Debug(string message, params object[] arguments)
        { }
        public void Debug(string message, Exception exception, params object[] arguments)
        { }

        public bool IsInfoEnabled { get; private set; }
        public void Info(string message, params object[] arguments)
        { }
        public void Info(string message, Exception exception, params object[] arguments)
        { }

        public bool IsWarnEnabled { get; private set; }
        public void Warning(string message, params object[] arguments)
        { }
        public void Warning(string message, Exception exception, params object[] arguments)
        { }

        public bool IsErrorEnabled { get; private set; }
        public void Error(string message, params object[] arguments)
        { }
        public void Error(string message, Exception exception, params object[] arguments)
        { }

        public bool IsFatalEnabled { get; private set; }
        public void Fatal(string message, params object[] arguments)
        { }
        public void Fatal(string message, Exception exception, params object[] arguments)
        { }
    }
}
