/*
 * Holds one log line with its level, theme and block markers, and stamps it when constructed with
 * the local time, the process id and both the operating-system and managed ids of the constructing
 * thread.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace LORDALIX.Logging
{
    /// <summary>
    /// One line of a log block, with the time, process and thread it was logged on.
    /// </summary>
    public class cLogEntry
    {
        public DateTime Time { get; private set; }
        public int ProcessId { get; private set; }
        public int ThreadId { get; private set; }
        public int ManagedThreadId { get; private set; }
        public string LogTheme { get; private set; }
        public LogLevels Level { get; private set; }
        public string Line { get; private set; }
        public bool IsFirstLine { get; private set; }
        public bool IsBlockStart { get; private set; }
        public bool IsBlockEnd { get; private set; }

        /// <summary>
        /// Read once per process and shared by every entry, since the id does not change while the
        /// process runs.
        /// </summary>
        private static readonly int myProcessId = Process.GetCurrentProcess().Id;

        public cLogEntry(LogLevels Level, string LogTheme, string Line, bool IsFirstLine, bool IsBlockStart, bool IsBlockEnd)
        {
            // Local time, taken when the entry is constructed.
            Time = DateTime.Now;
            ProcessId = myProcessId;
#pragma warning disable 618
            // AppDomain.GetCurrentThreadId is obsolete, so warning 618 is silenced around it; it
            // gives the operating-system thread id, which is not the same number as
            // ManagedThreadId below.
            ThreadId = AppDomain.GetCurrentThreadId();
#pragma warning restore 618
            ManagedThreadId = Thread.CurrentThread.ManagedThreadId;
            this.LogTheme = LogTheme;
            this.Level = Level;
            this.Line = Line;
            this.IsFirstLine = IsFirstLine;
            this.IsBlockStart = IsBlockStart;
            this.IsBlockEnd = IsBlockEnd;
        }
    }
}
