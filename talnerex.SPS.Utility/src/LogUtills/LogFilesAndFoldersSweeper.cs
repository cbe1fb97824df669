/*
 * Tidies a log folder in two passes that Sweep runs in order. The first pass handles top-level
 * files whose names contain ".log" and whose last write falls before today. Empty ones are deleted
 * and the rest are moved into a year\month\day subfolder; every file under SetupViewLog is also
 * copied into such a subfolder of that folder. The second pass walks the folder tree recursively,
 * deletes files last written before the cutoff date and removes emptied subfolders, so archived
 * files also expire. The cutoff is fixed at construction as the current time minus the given
 * lifetime. Sweep logs its errors instead of throwing; only the constructor throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.Utility.LogUtills
{
    public class LogFilesAndFoldersSweeper
    {
        /// <summary>
        /// Matched anywhere in a file name with Contains, not as an extension, so "app.log.1"
        /// qualifies.
        /// </summary>
        private const string LogsPattern = ".log";
        private const string HtmlLogsFolderPath = "SetupViewLog";
        private readonly DirectoryInfo _logFilesDir;
        private readonly DirectoryInfo _htmlLogsDir;
        /// <summary>
        /// Only the date part is compared, so files from the cutoff day itself are kept. Example:
        /// with a 120-day lifetime, a file last written 120 calendar days ago survives and one
        /// written 121 days ago is deleted.
        /// </summary>
        private readonly DateTime _validDate;
        private readonly ILog _logger;

        /// <exception cref="ArgumentException">logFilesDirectoryPath contains invalid path</exception>
        private LogFilesAndFoldersSweeper(string logFilesDirectoryPath, TimeSpan lifeTimeOfLogs, ILog logger)
        {
            // Null or empty is rejected before DirectoryInfo is built. A folder that does not
            // exist is rejected further down, after the log line, with paramName set.
            if (String.IsNullOrEmpty(logFilesDirectoryPath))
                throw new ArgumentException("Path to logs could not be empty string or null.");
            _logFilesDir = new DirectoryInfo(logFilesDirectoryPath);
            _htmlLogsDir = new DirectoryInfo(Path.Combine(logFilesDirectoryPath, HtmlLogsFolderPath));
            _validDate = DateTime.Now.Subtract(lifeTimeOfLogs);
            _logger = logger;

            if (_logger != null)
            {
                _logger.Info(string.Format("Path to log files is: {0}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs")));
            }

            if (!_logFilesDir.Exists)
                throw new ArgumentException("Invalid path", "logFilesDirectoryPath");
        }

        /// <summary>
        /// Sweeps the Logs folder under the configured application base path and logs through the
        /// shared logger. Throws ArgumentException when that folder does not exist.
        /// </summary>
        public LogFilesAndFoldersSweeper(TimeSpan lifeTimeOfLogs)
            : this(Path.Combine(Provider.Instance.ApplicationBasePath, "Logs"), lifeTimeOfLogs, LoggerManager.GetLogger())
        {

        }

        public void Sweep()
        {
            // Archiving runs before deletion, so files just moved into subfolders go through the
            // age check in the same call.
            MoveOldLogsToOwnFolders();
            SweepDirectory(_logFilesDir);
        }

        private void MoveOldLogsToOwnFolders()
        {
            try
            {
                var files = new List<FileInfo>(_logFilesDir.GetFiles());
                // Comparing the second argument with the first orders the list newest first by
                // last write time.
                files.Sort(
                    delegate(FileInfo rigth, FileInfo left)
                    {
                        return DateTime.Compare(left.LastWriteTime, rigth.LastWriteTime);
                    });
                foreach (FileInfo file in files)
                {
                    // Only files whose last write date differs from today's are archived; files
                    // written today stay in the top folder.
                    if (file.Name.Contains(LogsPattern) && file.LastWriteTime.Date != DateTime.Now.Date)
                    {
                        // Empty files are deleted instead of archived. A failed delete is logged,
                        // and the loop continues with the next file.
                        if (file.Length == 0)
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch(Exception e)
                            {
                                if (_logger != null) _logger.Error(String.Format("Could not remove {0}", file.Name), e);
                            }
                            continue;
                        }
                        SafeMove(file.FullName, CalculateArchiveFile(file));
                    }
                }

                // Every file in SetupViewLog is copied, not moved, whatever its name or date. If
                // that folder is missing, GetFiles throws and the outer catch logs it, after the
                // top-level files have already been handled.
                foreach (FileInfo file in _htmlLogsDir.GetFiles())
                {
                    SafeMove(file.FullName, CalculateArchiveFile(file), true);
                }
            }
            catch (Exception e)
            {
                if (_logger != null) _logger.Error("Error occurred during sweeping", e);
            }
        }

        /// <summary>
        /// Works depth first: subfolders are swept before this folder's files, so a subfolder
        /// emptied by its own pass is removed in that pass. Each recursive call has its own catch,
        /// so an exception stops the work for one folder only.
        /// </summary>
        private void SweepDirectory(DirectoryInfo dir)
        {
            try
            {
                foreach (DirectoryInfo directory in dir.GetDirectories())
                {
                    SweepDirectory(directory);
                }

                foreach (FileInfo file in dir.GetFiles())
                {
                    if (file.LastWriteTime.Date < _validDate.Date)
                    {
                        file.Delete();
                    }
                }

                // DirectoryInfo compares by reference here. That keeps the root from being deleted
                // because Sweep passes _logFilesDir itself as the root, while subfolders are new
                // objects.
                if (dir.GetFiles().Length == 0 && dir.GetDirectories().Length == 0 && !dir.Equals(_logFilesDir))
                {
                    dir.Delete();
                }
            }
            catch (Exception e)
            {
                if (_logger != null) _logger.Error(String.Format("Error occurred during sweeping {0}", dir.Name), e);
            }
        }

        /// <summary>
        /// The target stays inside the file's own directory:
        /// &lt;dir&gt;\&lt;year&gt;\&lt;MM&gt;\&lt;dd&gt;\ followed by the name from GetFileName.
        /// </summary>
        private string CalculateArchiveFile(FileSystemInfo file)
        {
            DirectoryInfo directory = ArchiveDirectory(file);
            return Path.Combine(directory.FullName, GetFileName(file.Name));
        }

        private DirectoryInfo ArchiveDirectory(FileSystemInfo file)
        {
            // Month and day are padded to two digits and the year is written as is. For example,
            // month 3 and day 7 give \03\07, and month 11 and day 21 give \11\21. The backslashes
            // are literal, so the layout relies on Windows path separators.
            var archiveFolder = new DirectoryInfo(
                Path.Combine(Path.GetDirectoryName(file.FullName),
                             String.Format("{0}\\{1}\\{2}", file.LastWriteTime.Year,
                                           file.LastWriteTime.Month < 10
                                               ? String.Format("0{0}", file.LastWriteTime.Month)
                                               : file.LastWriteTime.Month.ToString(),
                                           (file.LastWriteTime.Day < 10
                                                ? String.Format("0{0}", file.LastWriteTime.Day)
                                                : file.LastWriteTime.Day.ToString()))));
            return archiveFolder;
        }

        /// <summary>
        /// Moves ".log" to the end of the name: "app.log.1" becomes "app.1.log" and "app.log" stays
        /// "app.log". Names without ".log" are returned unchanged.
        /// </summary>
        private string GetFileName(string name)
        {
            if (name.Contains(LogsPattern))
            {
                return name.Replace(LogsPattern, String.Empty) + LogsPattern;
            }
            return name;
        }

        /// <summary>
        /// An archive file of the same name is deleted first, so the move or copy replaces it. On
        /// an IOException the operation is retried once, with "-" and a value from
        /// SequentialGuid.NewSqlGuid appended after the extension. A second IOException is logged
        /// as a warning. Any other exception type leaves this method and ends the pass in
        /// MoveOldLogsToOwnFolders.
        /// </summary>
        private void SafeMove(string actualFile, string archiveFile, bool leaveOriginalFile = false)
        {
            var archiveFolder = new DirectoryInfo(Path.GetDirectoryName(archiveFile));
            try
            {
                if (!archiveFolder.Exists)
                    archiveFolder.Create();

                if (File.Exists(archiveFile))
                {
                    File.Delete(archiveFile);
                }

                // Resets the source's creation time before it is moved or copied. The last write
                // time, which the age check reads, is not changed here.
                File.SetCreationTime(actualFile, DateTime.Now);
                if (!leaveOriginalFile)
                {
                    File.Move(actualFile, archiveFile);
                }
                else
                {
                    File.Copy(actualFile, archiveFile);
                }
            }
            catch (IOException)
            {
                try
                {
                    archiveFile = String.Format("{0}-{1}", archiveFile, SequentialGuid.NewSqlGuid());
                    if (!leaveOriginalFile)
                    {
                        File.Move(actualFile, archiveFile);
                    }
                    else
                    {
                        File.Copy(actualFile, archiveFile);
                    }
                }
                catch (IOException ex)
                {
                    // Somebody use log file or there is not valid permissions to operate with file.
                    if (_logger != null)
                    {
                        _logger.Warn(
                            String.Format("Could not move log file {0} to another location.", actualFile), ex);
                    }
                }
            }
        }
    }
}
