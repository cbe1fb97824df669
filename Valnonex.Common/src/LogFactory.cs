using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using NLog;

namespace Valnonex.Common
{
    /// <summary>
    /// Hands out NLog-backed logs: for the calling class, for a type, or by name.
    /// </summary>
    public static class LogFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetLog()
        {
            // The calling method's class names the log, as NLog's GetCurrentClassLogger does.
            Type caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return caller == null ? GetLog(nameof(LogFactory)) : GetLog(caller);
        }

        public static ILog GetLog(Type type)
        {
            return GetLog(Guard.NullArgument(type, nameof(type)).FullName);
        }

        public static ILog GetLog(string name)
        {
            return new NLogLogger(LogManager.GetLogger(name));
        }
    }
}
