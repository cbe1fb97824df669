/*
 * Provides a logger per type, plus one shared logger for LogHelper itself that a set of obsolete
 * static methods write to. Each Write method takes a lock on the LogHelper type and sends the
 * message to Debug, Info or Warning according to LogType. A message is written only when the
 * logger exists and that level is enabled. The Format shortcuts call WriteFormat with a fixed
 * level.
 */
using Valnonex.Common;
using System;

namespace talnerex.ServiceManager.BizLogic
{
  public static class LogHelper
  {

    /// <summary>
    /// Returns whatever LogFactory.GetLog gives for the type; the obsolete Log property is built
    /// from it once, when LogHelper is first initialized.
    /// </summary>
    public static ILog GetLogger(Type type) => LogFactory.GetLog(type);
    [Obsolete("Use named logger instead")]
    public static ILog Log { get; } = LogHelper.GetLogger(typeof (LogHelper));

    [Obsolete("Use named logger instead")]
    public static void WriteFormat(LogType logType, string logMessage, params object[] args)
    {
      // Locking on typeof(LogHelper) makes all three Write methods run one at a time across
      // threads, and any other code that locks on the same Type object shares this lock.
      lock (typeof (LogHelper))
      {
        // At most one of the three level checks matches a given logType; any value other than
        // DEBUG, INFO or WARN writes nothing.
        if (logType == LogType.DEBUG && LogHelper.Log != null && LogHelper.Log.IsDebugEnabled)
          LogHelper.Log.Debug(logMessage, args);
        if (logType == LogType.INFO && LogHelper.Log != null && LogHelper.Log.IsInfoEnabled)
          LogHelper.Log.Info(logMessage, args);
        // The WARN case is an inverted guard; returning early inside the lock still releases it.
        if (logType != LogType.WARN || LogHelper.Log == null || !LogHelper.Log.IsWarnEnabled)
          return;
        LogHelper.Log.Warning(logMessage, args);
      }
    }

    [Obsolete("Use named logger instead")]
    public static void WriteLog(string logMessage, LogType logType)
    {
      lock (typeof (LogHelper))
      {
        if (logType == LogType.DEBUG && LogHelper.Log != null && LogHelper.Log.IsDebugEnabled)
          LogHelper.Log.Debug(logMessage);
        if (logType == LogType.INFO && LogHelper.Log != null && LogHelper.Log.IsInfoEnabled)
          LogHelper.Log.Info(logMessage);
        if (logType != LogType.WARN || LogHelper.Log == null || !LogHelper.Log.IsWarnEnabled)
          return;
        LogHelper.Log.Warning(logMessage);
      }
    }

    [Obsolete("Use named logger instead")]
    public static void WriteLog(LogType logType, string logMessage, Exception exception)
    {
      lock (typeof (LogHelper))
      {
        if (logType == LogType.DEBUG && LogHelper.Log != null && LogHelper.Log.IsDebugEnabled)
          LogHelper.Log.Debug(logMessage, exception);
        if (logType == LogType.INFO && LogHelper.Log != null && LogHelper.Log.IsInfoEnabled)
          LogHelper.Log.Info(logMessage, exception);
        if (logType != LogType.WARN || LogHelper.Log == null || !LogHelper.Log.IsWarnEnabled)
          return;
        LogHelper.Log.Warning(logMessage, exception);
      }
    }

    [Obsolete("Use named logger instead")]
    public static void WarnFormat(string format, params object[] args) => LogHelper.WriteFormat(LogType.WARN, format, args);

    [Obsolete("Use named logger instead")]
    public static void InfoFormat(string format, params object[] args) => LogHelper.WriteFormat(LogType.INFO, format, args);

    [Obsolete("Use named logger instead")]
    public static void DebugFormat(string format, params object[] args) => LogHelper.WriteFormat(LogType.DEBUG, format, args);
  }
}
