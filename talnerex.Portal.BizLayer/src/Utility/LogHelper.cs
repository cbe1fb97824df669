using Valnonex.Common;

namespace talnerex.Portal.BizLayer
{
    /// <summary>
    /// Level of a portal business-layer log entry.
    /// </summary>
    public enum LogType
    {
        DEBUG,
        INFO,
        ERROR,
        WARN
    }

    /// <summary>
    /// Writes formatted entries of the portal business layer to the "Portal" log at the given
    /// level; a level the log has switched off writes nothing.
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog fileLog = LogFactory.GetLog("Portal");

        public static ILog Log
        {
            get { return fileLog; }
        }

        public static void WriteFormat(LogType logType, string logMessage, params object[] args)
        {
            switch (logType)
            {
                case LogType.DEBUG:
                    if (fileLog.IsDebugEnabled) fileLog.Debug(logMessage, args);
                    break;
                case LogType.INFO:
                    if (fileLog.IsInfoEnabled) fileLog.Info(logMessage, args);
                    break;
                case LogType.ERROR:
                    if (fileLog.IsErrorEnabled) fileLog.Error(logMessage, args);
                    break;
                case LogType.WARN:
                    if (fileLog.IsWarnEnabled) fileLog.Warning(logMessage, args);
                    break;
            }
        }
    }
}
