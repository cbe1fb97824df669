using System;
using log4net;

namespace talnerex.SPS.Instrumentation
{
    /// <summary>
    /// Static shortcuts to the product's common log ("talnerex.SPS").
    /// </summary>
    public static class Logger
    {
        private static readonly ILog Log = LoggerManager.GetLogger("talnerex.SPS");

        public static void Debug(object message) { Log.Debug(message); }
        public static void Info(object message) { Log.Info(message); }
        public static void Warn(object message) { Log.Warn(message); }

        public static void Error(object message)
        {
            // An exception is logged with its stack trace.
            var exception = message as Exception;
            if (exception != null)
                Log.Error(exception.Message, exception);
            else
                Log.Error(message);
        }
    }
}
