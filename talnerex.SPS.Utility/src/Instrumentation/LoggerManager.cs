using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

namespace talnerex.SPS.Instrumentation
{
    /// <summary>
    /// The product's logging facade: hands out log4net loggers, named after the calling class
    /// unless a type or name is given.
    /// </summary>
    public static class LoggerManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetLogger()
        {
            return LogManager.GetLogger(GetCallerType());
        }

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(typeof(LoggerManager).Assembly, name);
        }

        /// <summary>
        /// Logger with format-string methods (message, arguments).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetLog()
        {
            return new Log4NetLogger(LogManager.GetLogger(GetCallerType()));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Type GetCallerType()
        {
            // Frame 0 is this method, frame 1 the GetLogger/GetLog overload, frame 2 the caller.
            var method = new StackFrame(2, false).GetMethod();
            return method?.DeclaringType ?? typeof(LoggerManager);
        }
    }
}
