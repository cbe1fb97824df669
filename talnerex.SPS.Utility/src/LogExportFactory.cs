/*
 * Collects lists of log files for known log categories and returns each as a named LogInfo. The
 * constructor registers one method per KnownLog name in an AbstractFactory and works out the
 * application Logs folder and the worker log folder from the configuration provider. Lookups by
 * name, by flag combination or for every category all go through that registry, so each call scans
 * the disk again. Seven of the categories match file-name patterns and drop files whose embedded
 * eight-digit date is too old; the setup wizard log is not filtered, and the worker log keeps its
 * seven newest files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Valnonex.Contracts.Platform;

namespace talnerex.SPS.Utility
{
    public class LogExportFactory : ILogExportFactory
    {
        private readonly string _logFolder;
        private readonly string _workerLogFolder;
        /// <summary>
        /// Registry from KnownLog names to the Get*Log methods below, filled once in the
        /// constructor.
        /// </summary>
        private readonly AbstractFactory<LogInfo> _factory = new AbstractFactory<LogInfo>();
        public IConfigurationProvider ConfigurationProvider { get; set; }

        public LogExportFactory(IConfigurationProvider configurationProvider = null)
        {
            _factory.RegisterFactoryMethod(KnownLog.Console.ToString(), GetConsoleLog);
            _factory.RegisterFactoryMethod(KnownLog.HostCommon.ToString(), GetHostCommonLog);
            _factory.RegisterFactoryMethod(KnownLog.HostCommonX86.ToString(), GetHostCommonX86Log);
            _factory.RegisterFactoryMethod(KnownLog.ServiceRepository.ToString(), GetServiceRepositoryLog);
            _factory.RegisterFactoryMethod(KnownLog.HostScheduler.ToString(), GetHostSchedulerLog);
            _factory.RegisterFactoryMethod(KnownLog.Security.ToString(), GetSecurityLog);
            _factory.RegisterFactoryMethod(KnownLog.SetupWizard.ToString(), GetSetupWizardLog);
            _factory.RegisterFactoryMethod(KnownLog.Worker.ToString(), GetWorkerLog);
            _factory.RegisterFactoryMethod(KnownLog.WebInstaller.ToString(), GetWebInstallerLog);
            // A null argument falls back to the global configuration. Both folder paths are fixed
            // here, so assigning ConfigurationProvider later does not move them.
            ConfigurationProvider = configurationProvider ?? new AppGlobalConfigurationProvider();
            _logFolder = Path.Combine(ConfigurationProvider.ApplicationBasePath, @"Logs");
            _workerLogFolder = Path.Combine(ConfigurationProvider.ApplicationBasePath, @"Worker\Core\Logs");
        }

        /// <summary>
        /// Keeps a file unless the first run of eight digits in its string, read as year, month and
        /// day, is earlier than daysOld days before today in UTC; strings with no such run are
        /// always kept. The string tested here is the full path returned by Directory.GetFiles.
        /// </summary>
        IEnumerable<string> FilterOldFiles(IEnumerable<string> source, int daysOld = 7)
        {
            var t = DateTime.UtcNow.AddDays(-daysOld);
            // Packs the date as one integer so that plain integer comparison orders it by year,
            // then month, then day; for example, year 2, month 3, day 4 gives 20304.
            var minDate = t.Year * 10000 + t.Month * 100 + t.Day;
            var regDate = new Regex(@"[0-9]{8}");
            return source.Where(fileName =>
            {
                var date = regDate.Match(fileName);
                if (!date.Success)
                {
                    return true;
                }
                return int.Parse(date.Value) >= minDate;
            });
        }

        /// <summary>
        /// Union drops a file matched by more than one pattern, so it is listed once. patterns must
        /// have at least one element, and Directory.GetFiles throws if the Logs folder does not
        /// exist.
        /// </summary>
        LogInfo GetFilesByLogPattern(string name, string[] patterns)
        {
            var files = Directory.GetFiles(_logFolder, patterns[0]);
            for (var i = 1; i < patterns.Length; i++)
            {
                files = files.Union(Directory.GetFiles(_logFolder, patterns[i])).ToArray();
            }
            return new LogInfo
            {
                Name = name,
                Files = FilterOldFiles(files).Select(f => new Valnonex.Contracts.Platform.FileInfo
                {
                    Path = f
                }).ToArray()
            };
        }

        public virtual LogInfo GetConsoleLog()
        {
            return GetFilesByLogPattern("Console", new[] { "Console.*" });
        }

        public virtual LogInfo GetHostCommonLog()
        {
            return GetFilesByLogPattern("HostCommon", new[] { "HostCommon.*", "WE.HostCommon.*" });
        }

        public virtual LogInfo GetHostCommonX86Log()
        {
            return GetFilesByLogPattern("HostCommonX86", new[] { "HostCommonX86.*" });
        }

        public virtual LogInfo GetServiceRepositoryLog()
        {
            return GetFilesByLogPattern("ServiceRepository", new[] { @"Valnonex.Services.*" });
        }

        public virtual LogInfo GetHostSchedulerLog()
        {
            return GetFilesByLogPattern("HostScheduler", new[] { "HostScheduler.*" });
        }

        public virtual LogInfo GetSecurityLog()
        {
            return GetFilesByLogPattern("Security", new[] { "Security.*" });
        }

        public virtual LogInfo GetWebInstallerLog()
        {
            return GetFilesByLogPattern("WebInstaller", new[] { @"Valnonex.WebInstaller.*" });
        }

        /// <summary>
        /// Unlike the pattern-based logs, a missing folder gives an empty list, and no name dates
        /// are checked: the seven most recently written *.log* files are kept.
        /// </summary>
        public virtual LogInfo GetWorkerLog()
        {
            return new LogInfo
            {
                Name = "Worker",
                Files = Directory.Exists(_workerLogFolder) ? new DirectoryInfo(_workerLogFolder).GetFiles("*.log*").OrderByDescending(f => f.LastWriteTime).Select(f => new Valnonex.Contracts.Platform.FileInfo { Path = Path.Combine(_workerLogFolder, f.Name) }).Take(7).ToArray() : new Valnonex.Contracts.Platform.FileInfo[0]
            };
        }

        /// <summary>
        /// Every matching setup log is returned, with no age filter.
        /// </summary>
        public virtual LogInfo GetSetupWizardLog()
        {
            return new LogInfo
            {
                Name = "SetupWizard",
                Files = Directory.GetFiles(_logFolder, "Valnonex.Setup.log*").Select(f => new Valnonex.Contracts.Platform.FileInfo
                {
                    Path = f
                }).ToArray()
            };
        }

        /// <summary>
        /// An unregistered name yields default(LogInfo) from AbstractFactory.Get.
        /// </summary>
        public virtual LogInfo GetLog(string name)
        {
            return _factory.Get(name);
        }

        /// <summary>
        /// All returns every registered log. Otherwise an enum value is produced when all of its
        /// bits are set in knownLogs and it has a registered method. For example, with Console |
        /// Security, (Console &amp; k) == Console holds and (Worker &amp; k) == Worker fails, so
        /// only Console and Security are built.
        /// </summary>
        public virtual IEnumerable<LogInfo> GetLogs(KnownLog knownLogs)
        {
            return knownLogs == KnownLog.All ? GetAll() : Enum.GetValues(typeof(KnownLog)).OfType<KnownLog>().Where(c => (c & knownLogs) == c && _factory.Has(c.ToString())).Select(c => _factory.Get(c.ToString()));
        }

        /// <summary>
        /// The result is lazy, so the log folders are scanned each time it is enumerated.
        /// </summary>
        public virtual IEnumerable<LogInfo> GetAll()
        {
            return _factory.GetAll();
        }
    }
}
