/*
 * Wraps one shared log4net logger named "Portal" behind static helpers that write a message at a
 * chosen LogType. WriteFormat passes a format string and its arguments straight to the logger's
 * format methods. WriteLog first asks the matching Is*Enabled helper. Both write methods lock the
 * same object, so their calls run one at a time.
 */
using log4net;
using talnerex.SPS.Instrumentation;

namespace talnerex.Portal.UI.Utility
{
    public class LogHelper
    {
        /// <summary>
        /// Resolved once when the class initializes and shared by every caller of this class.
        /// </summary>
        private static readonly ILog fileLog = LoggerManager.GetLogger("Portal");

        public static ILog Log
        {
            get
            {
                return fileLog;
            }
        }

        public static void WriteFormat(LogType logType, string logMessage, params object[] args)
        {
            lock (typeof(LogHelper))
            {
                // The four checks are independent ifs; a LogType that matches none of them writes
                // nothing.
                if (fileLog != null && logType == LogType.DEBUG)
                    fileLog.DebugFormat(logMessage, args);
                if (fileLog != null && logType == LogType.INFO)
                    fileLog.InfoFormat(logMessage, args);
                if (fileLog != null && logType == LogType.ERROR)
                    fileLog.ErrorFormat(logMessage, args);
                if (fileLog != null && logType == LogType.WARN)
                    fileLog.WarnFormat(logMessage, args);
            }
        }

        public static void WriteLog(string logMessage, LogType logType)
        {
            lock (typeof(LogHelper))
            {
                // The null check comes first, so the enabled flag is read only when the logger
                // exists.
                if (fileLog != null && logType == LogType.DEBUG && IsDebugEnabled())
                    fileLog.Debug(logMessage);
                if (fileLog != null && logType == LogType.INFO && IsInfoEnabled())
                    fileLog.Info(logMessage);
                if (fileLog != null && logType == LogType.ERROR && IsErrorEnabled())
                    fileLog.Error(logMessage);
                if (fileLog != null && logType == LogType.WARN && IsWarnEnabled())
                    fileLog.Warn(logMessage);
            }
        }

        public static bool IsDebugEnabled()
        {
            return fileLog.IsDebugEnabled;
        }

        public static bool IsErrorEnabled()
        {
            return fileLog.IsErrorEnabled;
        }

        public static bool IsInfoEnabled()
        {
            return fileLog.IsInfoEnabled;
        }

        public static bool IsWarnEnabled()
        {
            return fileLog.IsWarnEnabled;
        }
    }
}
