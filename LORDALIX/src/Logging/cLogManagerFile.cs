/*
 * Writes log entries to a text file through a bounded in-memory queue that a background task
 * drains, and rotates the file by size. AddEntry holds the myBuffer monitor from a block's first
 * entry to its last, so the lines of a block stay together. Releasing the lock starts Consumer on
 * a Task if none is running. Consumer formats and writes one entry at a time and may rotate the
 * file through privReOpen at a block start. The static Create overloads build the path, directory
 * and access rule, then open the file before SetInstance installs it as the shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;


namespace LORDALIX.Logging
{
    public class cLogManagerFile : cLogManager
    {
        /// <summary>
        /// Byte length above which CheckFileSize rotates the file. Create raises it to at least
        /// DefMaxFileSizeDebug when a debug marker file is present, and it must be set before
        /// privOpen because privOpen checks the size at once.
        /// </summary>
        public long MaxFileSize = DefMaxFileSize;
        public const int DefMaxBuffer = 256;
        /// <summary>
        /// Queue length at which GetProducerLock blocks a new block until Consumer drains the
        /// queue. privOpen also uses it as the initial list capacity.
        /// </summary>
        public int MaxBuffer = DefMaxBuffer;
        public const int DefReleaseBuffer = 32;
        /// <summary>
        /// Queue length at or below which Consumer sets MyResetEvent to wake blocked producers.
        /// With the defaults, a producer stopped at 256 entries resumes once 32 or fewer remain.
        /// </summary>
        public int ReleaseBuffer = DefReleaseBuffer;
        /// <summary>
        /// 16777216 bytes is 16 MiB for normal rotation; the debug size below is 1 GiB.
        /// </summary>
        public const long DefMaxFileSize = 16777216;
        public const long DefMaxFileSizeDebug = 1073741824;

        private string privFileName;
        /// <summary>
        /// privFileStream and privFile are replaced by privReOpen during rotation, and both are
        /// null when opening or reopening failed.
        /// </summary>
        private Stream privFileStream;
        private TextWriter privFile;
        /// <summary>
        /// Set means producers may add entries. GetProducerLock resets it when the queue is full
        /// and Consumer sets it again; privOpen creates it in the set state.
        /// </summary>
        private ManualResetEventSlim MyResetEvent;
        /// <summary>
        /// Holds the pending entries and is also the monitor object that guards both itself and
        /// myConsumer. It stays null when privOpen failed.
        /// </summary>
        private List<cLogEntry> myBuffer;
        /// <summary>
        /// The running drain task, or null when none is running. It is assigned only while the
        /// myBuffer monitor is held.
        /// </summary>
        private Task myConsumer;

        /// <summary>
        /// Calls Close, which drains the queue through Flush before disposing the stream.
        /// </summary>
        ~cLogManagerFile()
        {
            Close();
        }

        public string GetLogFileName()
        {
            return privFileName;
        }

        public override void Flush()
        {
            try
            {
                // myBuffer, not the stream, tells whether the log was opened: the consumer sets the
                // stream to null for a moment while it rotates the file.
                if (myBuffer == null) return;
                // Starts a drain task if entries are waiting and none is running. The task is
                // copied to t under the lock because Consumer clears myConsumer when it ends, and
                // the wait happens outside the monitor so Consumer can take it.
                Task t = null;
                Monitor.Enter(myBuffer);
                if (myBuffer.Count > 0 && myConsumer == null)
                    myConsumer = Task.Run(() => { Consumer(); });
                t = myConsumer;
                Monitor.Exit(myBuffer);
                if (t != null) t.Wait();
                try
                {
                    // The stream is flushed only after the queue has been written. Every error in
                    // this method is swallowed.
                    if (privFileStream.CanWrite)
                    {
                        privFileStream.Flush();
                    }
                }
                catch
                { }
            }
            catch
            { }
        }

        public override void Close()
        {
            // Flush runs first so queued entries reach the file before the stream is disposed.
            Flush();
            try
            {
                if (privFileStream != null)
                {
                    try
                    {
                        privFileStream.Dispose();
                    }
                    catch
                    {
                    }
                }
                privFileStream = null;
            }
            catch
            {
            }
        }

        protected internal override void privLogSingleLine(cLogEntry Entry)
        {
            // Passes the entry to DebugOutput, then queues it for the file.
            DebugOutput(Entry);
            AddEntry(Entry);
        }

        /// <summary>
        /// Rotates the log. It removes earlier copies matching name-*.ext, closes the writer,
        /// renames the current file to name-yyyy-MM-dd-HH-mm-ss.ext and creates a new empty file,
        /// so for app.log the copy is app-&lt;timestamp&gt;.log. Each step swallows its own errors,
        /// so a failed delete or move does not stop the new file from being created. If creation
        /// fails, both fields end up null and Consumer stops writing.
        /// </summary>
        private void privReOpen()
        {
            // Nothing to rotate when the file was never opened.
            if (privFile == null) return;
            try
            {
                string dir = Path.GetDirectoryName(privFileName);
                string filename = Path.GetFileNameWithoutExtension(privFileName);
                string ext = Path.GetExtension(privFileName);
                // Delete existing Versions in directory
                try
                {
                    foreach (string FileName in Directory.GetFiles(dir, filename + "-*" + ext))
                        File.Delete(Path.Combine(dir, FileName));
                }
                catch
                {
                }
                try
                {
                    // Close existing logstream
                    privFile.Flush();
                    privFile.Close();

                    // move existing log file
                    var newName = Path.Combine(dir, filename + "-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ext);
                    File.Move(privFileName, newName);
                }
                catch
                {
                }
                try
                {
                    // Removes the live file if the move left it in place.
                    if (File.Exists(privFileName))
                    {
                        File.Delete(privFileName);
                    }
                }
                catch
                {
                }

                // Cleared first so that a null result from GetFileStream leaves both fields null
                // rather than pointing at the closed writer.
                privFile = null;
                privFileStream = null;

                privFileStream = GetFileStream(privFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                if (privFileStream != null)
                {
                    privFile = new StreamWriter(privFileStream, Encoding.UTF8);
                }
            }
            catch
            {
                privFile = null;
                privFileStream = null;
            }
        }

        /// <summary>
        /// Called only on open and at block starts, so rotation never splits a block even when that
        /// block pushes the file past MaxFileSize.
        /// </summary>
        private void CheckFileSize()
        {
            if (privFileStream == null)
                return;
            if (privFileStream.Length > MaxFileSize)
            {
                privReOpen();
            }
        }

        private bool privOpen(String FileName)
        {
            try
            {
                privFile = null;
                privFileStream = null;
                privFileName = FileName;

                // Append mode keeps earlier content across restarts. CheckFileSize then rotates at
                // once if the existing file is already over MaxFileSize.
                privFileStream = GetFileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.Read);

                if (privFileStream != null)
                {
                    privFile = new StreamWriter(privFileStream, System.Text.Encoding.UTF8);
                }

                if (privFile != null)
                    CheckFileSize();

                // The queue and the event exist only after a successful open, and Flush relies on
                // myBuffer to tell whether that happened.
                if (privFile != null)
                {
                    MyResetEvent = new ManualResetEventSlim(true);
                    myBuffer = new List<cLogEntry>(MaxBuffer);
                    myConsumer = null;
                }
            }
            catch
            {
            }
            // True only when a writer exists; Create returns null otherwise.
            return (privFile != null);
        }

        /// <summary>
        /// Takes the lock only long enough to remove the head entry, so producers can keep adding
        /// while a line is written. When the queue is empty it clears myConsumer under that same
        /// lock and ends, and a later release starts a new task.
        /// </summary>
        private void Consumer()
        {
            try
            {
                cLogEntry e;
                do
                {
                    e = null;
                    Monitor.Enter(myBuffer);
                    {
                        // Wakes producers waiting in GetProducerLock once the backlog is down to
                        // ReleaseBuffer: with 33 entries queued the event stays reset, with 32 it
                        // is set.
                        if (myBuffer.Count <= ReleaseBuffer)
                            MyResetEvent.Set();
                        if (myBuffer.Count > 0)
                        {
                            e = myBuffer[0];
                            myBuffer[0] = null;
                            myBuffer.RemoveAt(0);
                        }
                        else
                            myConsumer = null;
                    }
                    Monitor.Exit(myBuffer);
                    if (privFile != null && e != null)
                    {
                        // privFile is checked again because a failed rotation leaves it null.
                        if (e.IsBlockStart)
                            CheckFileSize();
                        if (privFile != null)
                        {
                            string S;
                            // First lines carry a tab-separated header of timestamp,
                            // process:thread(managed thread), theme and level. Continuation lines
                            // get three tabs in its place, so every line's text lands in the fifth
                            // column.
                            if (e.IsFirstLine)
                            {
                                S = e.Time.ToString("yyyy-MM-dd HH:mm:ss:fffff");
                                String P = e.ProcessId.ToString() + ":" + e.ThreadId.ToString() + "(" + e.ManagedThreadId.ToString() + ")";
                                S += "\t" + P;
                                S += "\t" + e.LogTheme;
                                S += "\t" + e.Level.ToString();
                            }
                            else
                                S = "\t\t\t";
                            S += "\t" + e.Line;
                            privFile.WriteLine(S);

                            // Flushing at block end makes each complete block visible in the file
                            // without flushing after every line.
                            if (e.IsBlockEnd)
                            {
                                privFile.Flush();
                            }
                        }
                    }
                } while (e != null);
            }
            catch
            {
                // On any error the task gives up. Clearing myConsumer and setting the event lets
                // blocked producers continue and lets the next release start a fresh task.
                lock (myBuffer)
                {
                    myConsumer = null;
                }
                MyResetEvent.Set();
            }
        }

        /// <summary>
        /// Adds new entries for "BUILTIN\Users" to the file security
        /// </summary>
        /// <param name="Path"></param>
        public static void SetReadWriteAccessForUsers(string Path)
        {
            try
            {
                // get user sid
                var sid_users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                var rights = FileSystemRights.ReadData
                        | FileSystemRights.WriteData
                        | FileSystemRights.AppendData
                        | FileSystemRights.ReadExtendedAttributes
                        | FileSystemRights.WriteExtendedAttributes
                        | FileSystemRights.ExecuteFile
                        | FileSystemRights.DeleteSubdirectoriesAndFiles
                        | FileSystemRights.ReadAttributes
                        | FileSystemRights.WriteAttributes
                        | FileSystemRights.Delete
                        | FileSystemRights.ReadPermissions;

                // Inherit to folder + files only
                var inheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                // InheritOnly makes the Users rule apply to folders and files created below the
                // directory, not to the directory itself.
                var propagation = PropagationFlags.InheritOnly;

                var FSRR = new FileSystemAccessRule(
                        sid_users,
                        rights,
                        inheritance,
                        propagation,
                        AccessControlType.Allow);

                // The rule is added to the directory's existing ACL rather than replacing it.
                var Sec = Directory.GetAccessControl(Path);
                Sec.AddAccessRule(FSRR);

                Directory.SetAccessControl(Path, Sec);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds FilePath\Company\Product[\SubFolder]\Name from the company and product names
        /// returned for the assembly. When Name is empty, the file name is the assembly file name
        /// plus .log. For example, with SubFolder "Svc" and no Name, the result is
        /// FilePath\Company\Product\Svc\&lt;assembly file name&gt;.log.
        /// </summary>
        static private string GetLogFileNameFromAssembly(string FilePath, Assembly A = null, string Name = null, string SubFolder = null)
        {
            var CompanyName = GetAssemblyCompanyName(A);
            var ProductName = GetAssemblyProductName(A);
            var AsmName = Name;
            if (String.IsNullOrEmpty(AsmName))
                AsmName = GetAssemblyFileName(A) + ".log";

            String DestinationPath = Path.Combine(FilePath, CompanyName, ProductName);
            if (!String.IsNullOrEmpty(SubFolder))
                DestinationPath = Path.Combine(DestinationPath, SubFolder);
            DestinationPath = Path.Combine(DestinationPath, AsmName);

            return DestinationPath;
        }

        public static void CreateInstance(String FileName)
        {
            SetInstance(Create(FileName));
        }

        public static cLogManagerFile Create(String FileName)
        {
            // cLogManager.Instance must already exist, because the new manager copies its level
            // unless a debug marker overrides it.
            var OldLevel = cLogManager.Instance.Level;
            var MyFile = new cLogManagerFile();

            string DirectoryName = Path.GetDirectoryName(FileName);
            // A bare file name gives an empty directory. Then no directory is created, and the
            // debug marker is looked up relative to the working directory.
            if (DirectoryName != "")
            {
                if (!Directory.Exists(DirectoryName))
                {
                    Directory.CreateDirectory(DirectoryName);
                    // Users access is granted only on directories that this call creates.
                    SetReadWriteAccessForUsers(DirectoryName);
                }
            }
            MyFile.Level = OldLevel;
            // A file named debug beside the log switches to Debug level and raises the rotation
            // size to at least 1 GiB.
            if (File.Exists(Path.Combine(DirectoryName, "debug")))
            {
                MyFile.Level = LogLevels.Debug;
                MyFile.MaxFileSize = Math.Max(MyFile.MaxFileSize, DefMaxFileSizeDebug);
            }
            // Returns null when the file cannot be opened.
            if (MyFile.privOpen(FileName))
                return MyFile;
            return null;
        }

        /// <summary>
        /// LM can be null when Create failed; the current instance is then kept.
        /// </summary>
        static private void SetInstance(cLogManagerFile LM)
        {
            if (LM == null) return;
            cLogManager.Instance = LM;
            cLogManager.DefaultLogger = LM.GetLogger();
        }

        /// <summary>
        /// Returns the new manager, or null when opening failed and the previous instance stays
        /// active.
        /// </summary>
        static public cLogManagerFile CreateInstance(Boolean LocalMachine, Assembly A = null, string Name = null, string SubFolder = null)
        {
            var LM = Create(LocalMachine, A, Name, SubFolder);
            SetInstance(LM);
            return LM;
        }

        /// <summary>
        /// Builds the same path as Create(LocalMachine, ...), except that it falls back to the
        /// executing assembly rather than the entry assembly when A is null.
        /// </summary>
        static public String GetDefaultPath(Boolean LocalMachine, Assembly A = null, string Name = null, string SubFolder = null)
        {
            var myAssembly = A;
            if (myAssembly == null)
                myAssembly = Assembly.GetExecutingAssembly();
            String FilePath;
            // LocalMachine chooses the all-users application data folder; otherwise the current
            // user's local application data folder is used.
            if (LocalMachine)
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            else
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return GetLogFileNameFromAssembly(FilePath, myAssembly, Name, SubFolder);

        }

        static public cLogManagerFile Create(Boolean LocalMachine, Assembly A = null, string Name = null, string SubFolder = null)
        {
            var myAssembly = A;
            // With no assembly given, the entry assembly supplies the company, product and file
            // names.
            if (myAssembly == null) myAssembly = Assembly.GetEntryAssembly();
            String FilePath;
            if (LocalMachine)
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            else
                FilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            return Create(GetLogFileNameFromAssembly(FilePath, myAssembly, Name, SubFolder));
        }

        /// <summary>
        /// Lock for producer. Call "ReleaseProducerLock" to release lock
        /// </summary>
        private void GetProducerLock()
        {
            Boolean lockAcquired = false;
            do
            {
                Monitor.Enter(myBuffer);
                {
                    // The monitor is still held on return, and the caller keeps it until
                    // ReleaseProducerLock. When the queue is full, the monitor is released before
                    // waiting and retaken on the next pass, which checks the count again. The
                    // limit is checked only at block starts, so a long block can push the queue
                    // past MaxBuffer.
                    if (myBuffer.Count >= MaxBuffer)
                    {
                        // Reset is done under the lock before Wait, so a Set by Consumer after
                        // this point is not lost.
                        MyResetEvent.Reset();
                        if (myConsumer == null)
                            myConsumer = Task.Run(() => { Consumer(); });
                        Monitor.Exit(myBuffer);
                        MyResetEvent.Wait();
                    }
                    else
                        lockAcquired = true;
                }
            } while (!lockAcquired);
        }

        private void ReleaseProducerLock()
        {
            // Runs while the caller still holds the monitor, so starting the task cannot race with
            // Consumer clearing myConsumer.
            if (myConsumer == null && myBuffer.Count > 0)
                myConsumer = Task.Run(() => { Consumer(); });
            try
            {
                Monitor.Exit(myBuffer);
            }
            catch { }
        }

        /// <summary>
        /// Every entry from a block start to its block end is added while one thread holds the
        /// myBuffer monitor, so blocks from different threads cannot interleave. Each block must
        /// begin with an IsBlockStart entry and end with an IsBlockEnd entry on the same thread,
        /// and a single-line entry carries both flags. myBuffer must exist, so this works only
        /// after a successful privOpen.
        /// </summary>
        public void AddEntry(cLogEntry Entry)
        {
            if (Entry.IsBlockStart)
                GetProducerLock();
            myBuffer.Add(Entry);
            if (Entry.IsBlockEnd)
                ReleaseProducerLock();
        }
    }
}
