/*
 * Wraps one log4net logger named "ServiceCatalog", fetched once when the type initializes, and
 * maps LogType values onto its level methods. WriteFormat and WriteLog both hold a lock on the
 * LogHelper type while writing, so the two serialize with each other.
 */
using log4net;
using talnerex.SPS.Instrumentation;

namespace talnerex.Portal.WebUI.Utility
{
    public class LogHelper
    {
        private static readonly ILog fileLog =
            LoggerManager.GetLogger("ServiceCatalog");

        public static ILog Log
        {
            get { return fileLog; }
        }


        #region Public Methods

        public static void WriteFormat(LogType logType, string logMessage, params object[] args)
        {
            lock (typeof(LogHelper))
            {
                // These format calls do not consult the Is*Enabled helpers first, unlike WriteLog.
                if ((fileLog != null) && (logType == LogType.DEBUG)) fileLog.DebugFormat(logMessage, args);
                if ((fileLog != null) && (logType == LogType.INFO)) fileLog.InfoFormat(logMessage, args);
                if ((fileLog != null) && (logType == LogType.ERROR)) fileLog.ErrorFormat(logMessage, args);
                if ((fileLog != null) && (logType == LogType.WARN)) fileLog.WarnFormat(logMessage, args);
            }
        }

        public static void WriteLog(string logMessage, LogType logType)
        {
            lock (typeof(LogHelper))
            {
                // Each message is written only when its level is enabled; a LogType other than the
                // four writes nothing.
                if ((fileLog != null) && (logType == LogType.DEBUG) && (IsDebugEnabled()))
                    fileLog.Debug(logMessage);
                if ((fileLog != null) && (logType == LogType.INFO) && (IsInfoEnabled()))
                    fileLog.Info(logMessage);
                if ((fileLog != null) && (logType == LogType.ERROR) && (IsErrorEnabled()))
                    fileLog.Error(logMessage);
                if ((fileLog != null) && (logType == LogType.WARN) && (IsWarnEnabled()))
                    fileLog.Warn(logMessage);
            }
        }

        /// <summary>
        /// fileLog is not null-checked here; WriteLog reaches these only after its null test
        /// because &amp;&amp; stops at the first false operand.
        /// </summary>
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

        #endregion
    }
}
