using System;

namespace Valnonex.Common
{
    /// <summary>
    /// Common log: message is a format string filled with arguments; an optional exception is
    /// logged with it. The Is...Enabled flags let callers skip building messages.
    /// </summary>
    public interface ILog
    {
        bool IsTraceEnabled { get; }
        void Trace(string message, params object[] arguments);
        void Trace(string message, Exception exception, params object[] arguments);

        bool IsDebugEnabled { get; }
        void Debug(string message, params object[] arguments);
        void Debug(string message, Exception exception, params object[] arguments);

        bool IsInfoEnabled { get; }
        void Info(string message, params object[] arguments);
        void Info(string message, Exception exception, params object[] arguments);

        bool IsWarnEnabled { get; }
        void Warning(string message, params object[] arguments);
        void Warning(string message, Exception exception, params object[] arguments);

        bool IsErrorEnabled { get; }
        void Error(string message, params object[] arguments);
        void Error(string message, Exception exception, params object[] arguments);

        bool IsFatalEnabled { get; }
        void Fatal(string message, params object[] arguments);
        void Fatal(string message, Exception exception, params object[] arguments);
    }
}
