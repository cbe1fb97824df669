/*
 * Filters log entries by level, splits each message into lines and passes each line as a cLogEntry
 * to the overridable privLogSingleLine, which in the base writes to an attached debugger. Every
 * entry carries three flags: first part of its message, first line of the block, and last line of
 * the block. A derived writer can use these flags to frame a block. The static logging methods and
 * LogAssemblyInfo catch every exception, so logging cannot throw into the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace LORDALIX.Logging
{
    /// <summary>
    /// Base log manager: filters by Level, cuts each message into lines and hands them on as one
    /// block to privLogSingleLine. The base writes to an attached debugger only; cLogManagerFile
    /// writes to a file. The static methods log through DefaultLogger and never throw.
    /// </summary>
    public class cLogManager
    {
        /// <summary>
        /// Field initializers run in textual order, so Instance must stay above DefaultLogger or
        /// GetLogger would be called on null.
        /// </summary>
        public static cLogManager Instance = new cLogManager();
        /// <summary>
        /// DefaultLogger keeps the manager that Instance held at type initialization. Assigning a
        /// new Instance later does not move the static methods to it unless DefaultLogger is
        /// replaced too.
        /// </summary>
        public static cLogger DefaultLogger = Instance.GetLogger();

        /// <summary>
        /// Entries below this level are dropped.
        /// </summary>
        public LogLevels Level = LogLevels.Info;

        public cLogger GetLogger()
        {
            return new cLogger(this);
        }

        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
        }

        protected internal virtual void privLogSingleLine(cLogEntry Entry)
        {
            DebugOutput(Entry);
        }

        protected void DebugOutput(cLogEntry Entry)
        {
            // With no debugger attached, the base writes nothing at all. The level's numeric value
            // is passed as the debugger level.
            if (Debugger.IsAttached)
                Debugger.Log((int)Entry.Level, Entry.LogTheme, Entry.Line + Environment.NewLine);
        }

        /// <summary>
        /// Logs the messages as one block; the first line of each message is a first line.
        /// </summary>
        internal void privLog(LogLevels Level, string LogTheme, params string[] Messages)
        {
            if (Level < this.Level)
                return;
            var Lines = new List<KeyValuePair<string, bool>>();
            foreach (var Message in Messages)
            {
                // A null message logs as one empty line. Normalizing "\r\n" keeps a stray '\r' off
                // each line, but a lone '\r' stays inside its line.
                var Parts = (Message ?? "").Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < Parts.Length; i++)
                    Lines.Add(new KeyValuePair<string, bool>(Parts[i], i == 0));
            }
            // Messages "a\nb" and "c" give three entries. "a" opens both the block and its
            // message, "b" continues that message, and "c" opens its message and closes the block.
            // A single line is both first and last.
            for (int i = 0; i < Lines.Count; i++)
                privLogSingleLine(new cLogEntry(Level, LogTheme, Lines[i].Key, Lines[i].Value, i == 0, i == Lines.Count - 1));
        }

        protected static Stream GetFileStream(string FileName, FileMode Mode, FileAccess Access, FileShare Share)
        {
            try
            {
                // Any failure to open, such as a missing folder or a sharing conflict, returns
                // null instead of throwing, so callers must check for null.
                return new FileStream(FileName, Mode, Access, Share);
            }
            catch
            {
                return null;
            }
        }

        protected static string GetAssemblyCompanyName(Assembly A)
        {
            var Attr = A == null ? null : A.GetCustomAttribute<AssemblyCompanyAttribute>();
            return Attr == null ? "" : Attr.Company;
        }

        protected static string GetAssemblyProductName(Assembly A)
        {
            var Attr = A == null ? null : A.GetCustomAttribute<AssemblyProductAttribute>();
            return Attr == null ? "" : Attr.Product;
        }

        protected static string GetAssemblyFileName(Assembly A)
        {
            return A == null ? "" : Path.GetFileNameWithoutExtension(A.Location);
        }

        private static void privLogStatic(LogLevels Level, string LogTheme, params string[] Messages)
        {
            try
            {
                // Failures from a derived writer are also swallowed here.
                DefaultLogger.Manager.privLog(Level, LogTheme, Messages);
            }
            catch
            {
            }
        }

        public static void LogEntry(string Message, LogLevels Level = LogLevels.Info)
        {
            privLogStatic(Level, "Entry", Message);
        }

        public static void LogMethodBegin(MethodBase CM, LogLevels Level = LogLevels.Debug)
        {
            // When there is no declaring type, the null part concatenates as empty, giving "Begin
            // .Name".
            privLogStatic(Level, "Method", "Begin " + CM.DeclaringType?.FullName + "." + CM.Name);
        }

        public static void LogMethodEnd(MethodBase CM, LogLevels Level = LogLevels.Debug)
        {
            privLogStatic(Level, "Method", "End " + CM.DeclaringType?.FullName + "." + CM.Name);
        }

        /// <summary>
        /// The exception and its inner exceptions form one block, each with its stack trace.
        /// </summary>
        public static void LogException(Exception E, LogLevels Level = LogLevels.Error)
        {
            var Messages = new List<string>();
            // Exceptions are listed outermost first. Each one is a separate message, so its stack
            // trace lines follow its own first line within the block.
            for (var Ex = E; Ex != null; Ex = Ex.InnerException)
                Messages.Add(Ex.GetType().FullName + ": " + Ex.Message + (Ex.StackTrace == null ? "" : Environment.NewLine + Ex.StackTrace));
            privLogStatic(Level, "Exception", Messages.ToArray());
        }
    }

    /// <summary>
    /// A logger bound to its manager, handed out by cLogManager.GetLogger.
    /// </summary>
    public class cLogger
    {
        public cLogManager Manager { get; private set; }

        public cLogger(cLogManager Manager)
        {
            this.Manager = Manager;
        }

        public void LogAssemblyInfo(Assembly A, LogLevels Level = LogLevels.Info)
        {
            // A null assembly or any failure while reading it logs nothing.
            try
            {
                var FileVersion = A.GetCustomAttribute<AssemblyFileVersionAttribute>();
                // The four lines are logged as one block under the theme "Assembly".
                Manager.privLog(Level, "Assembly", "Assembly: " + A.FullName,
                    "File version: " + (FileVersion == null ? "" : FileVersion.Version),
                    "Location: " + A.Location,
                    "Runtime: " + Environment.Version + ", process: " + Process.GetCurrentProcess().ProcessName);
            }
            catch
            {
            }
        }
    }
}
