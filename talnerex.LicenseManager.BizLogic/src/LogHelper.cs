using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic
{
    [ExcludeFromCodeCoverage]
    public class LogHelper
    {
        #region fields

        private static readonly ILog fileLog = LogFactory.GetLog("LCM");

        #endregion fields

        #region properties

        public static ILog Log => fileLog;

        #endregion properties

        #region methods

        /// <summary>
        /// Serialised on the type object; an unknown LogType, or a level that is disabled, writes
        /// nothing.
        /// </summary>
        public static void WriteLog(string logMessage, LogType logType)
        {
            lock (typeof(LogHelper))
            {
                if (fileLog != null && logType == LogType.DEBUG && fileLog.IsDebugEnabled) fileLog.Debug(logMessage);
                if (fileLog != null && logType == LogType.INFO && fileLog.IsInfoEnabled) fileLog.Info(logMessage);
                if (fileLog != null && logType == LogType.ERROR && fileLog.IsErrorEnabled) fileLog.Error(logMessage);
                if (fileLog != null && logType == LogType.WARNING && fileLog.IsWarnEnabled) fileLog.Warning(logMessage);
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

        public static void WriteStackTrace2Log(Guid processId, bool ignoreDebugMode = false)
        {
            WriteStackTrace2Log(processId.ToString(), ignoreDebugMode);
        }

        public static void WriteStackTrace2Log(string message, bool ignoreDebugMode = false)
        {
            // ignoreDebugMode forces the trace even when debug is off; it is then written at INFO,
            // because a DEBUG entry would be dropped.
            if (ignoreDebugMode || fileLog.IsDebugEnabled)
            {
                var trace = new System.Diagnostics.StackTrace();
                var stackTrace = string.Empty;

                // there are 2 reasons we do not start by 0
                // 1) in the stackTrace.GetFrame(0), the 0 index is this function that is why we skip it
                // 2) in the case we have anonymous delegate, the reflected typename will be null the reason is
                // that the anonymous call is done with $ and compiler so we do not get the original method name in stackTrace
                // ie intead of Myclass.MyMethod, we get $ cpmpiler <>... that has a null typename, and a name [Invoke]
                // to bypass this, we start at index 1 so that anonymous delegate and skipped
                for (var i = 1; i < trace.FrameCount; i++)
                {
                    // A frame is built again by index with file info, separately from the trace
                    // captured above.
                    var sf = new System.Diagnostics.StackFrame(i, true);
                    var methodBase = sf.GetMethod();
                    // ReflectedType can be null for some frames, and this line would then throw.
                    var currentMethod = methodBase.ReflectedType.FullName;

                    // The frame that stops the loop is still appended, so the trace ends with the
                    // first caller outside the two namespaces.
                    stackTrace += Environment.NewLine + currentMethod + ": " + methodBase.Name;

                    // we include only out stack
                    if (!currentMethod.Contains("Valnonex") && !currentMethod.Contains("talnerex"))
                    {
                        break;
                    }
                }

                // Level is chosen again at write time, so the entry lands at whichever level is
                // currently enabled.
                WriteLog($"[{message}] [Stack Trace] {stackTrace}", fileLog.IsDebugEnabled ? LogType.DEBUG : LogType.INFO);
            }
        }

        public static void LogInfo(string logMessage)
        {
            WriteLog(logMessage, LogType.INFO);
        }


        public static void LogDebug(string logMessage)
        {
            WriteLog(logMessage, LogType.DEBUG);
        }

        public static void LogError(string logMessage)
        {
            WriteLog(logMessage, LogType.ERROR);
        }

        public static void LogError(Exception ex)
        {
            LogError(ex.Message, ex);
        }

        /// <summary>
        /// Bypasses WriteLog and its lock so that the exception object is passed to the logger.
        /// </summary>
        public static void LogError(string logMessage, Exception ex)
        {
            if (fileLog != null && fileLog.IsErrorEnabled) fileLog.Error(logMessage, ex);
        }

        public static void LogWarning(string logMessage)
        {
            WriteLog(logMessage, LogType.WARNING);
        }

        #endregion methods
    }
}
