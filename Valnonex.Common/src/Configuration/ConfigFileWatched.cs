/*
 * Reads attribute values from an XML configuration file and reloads the file lazily after it
 * changes on disk. A constructor resolves the file path, marks the cached document as stale and
 * starts a FileSystemWatcher on that one file. The watcher's change handler only clears the
 * `_isCurrent` flag. The next `GetConfigValue` call sees the cleared flag and reparses the whole
 * file before it looks up a value. The key-based provider members are not implemented and throw
 * `NotSupportedException`.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Valnonex.Common.Configuration
{
    public class ConfigFileWatched : IConfigurationProvider
    {
        public event EventHandler OnSystemConfigurationChanged = delegate { };

        private readonly string _filePath;
        /// <summary>
        /// Shared between the watcher callback, which sets it to false, and `GetConfigValue`, which
        /// reloads the file whenever it finds it false.
        /// </summary>
        private bool _isCurrent;
        private FileSystemWatcher _configFileWatcher;
        private XmlDocument _xmlDoc;


        public ConfigFileWatched(Assembly assembly)
        {
            Guard.NullArgument(assembly, nameof(assembly));

            // First candidate is the assembly file plus a ".Config" suffix; for example,
            // C:\app\Foo.dll gives C:\app\Foo.dll.Config.
            var executablePath = assembly.Location + ".Config";

            if (!File.Exists(executablePath))
            {
                var assemblyName = Path.GetFileName(assembly.Location);
                // Fallback is the same file name under `ApplicationBinFolder`; the exception below
                // reports both paths that were tried.
                executablePath = Path.Combine(ApplicationBinFolder, assemblyName + ".Config");

                if (!File.Exists(executablePath))
                {
                    throw new Exception( $"The file {assembly.Location}.Config was not found. Also tried {executablePath}.");
                }
            }

            _filePath = executablePath;
            _isCurrent = false;
            // Starts the watcher only after `_filePath` is set, because `InitWatcher` derives the
            // directory and file name from it.
            InitWatcher();
        }


        public ConfigFileWatched(string filePath)
        {
            Guard.NullArgument(filePath, nameof(filePath));

            if (!File.Exists(filePath))
            {
                throw new Exception($"The file {filePath} does not exist.");
            }

            _filePath = filePath;
            _isCurrent = false;
            InitWatcher();
        }

        public T GetConfigValue<T>(string sectionName, string propertyName, T defaultValue = default(T))
        {
            if (!_isCurrent)
            {
                ReadFile();
            }

            // `sectionName` is appended to an XPath, so it selects the matching element directly
            // under the configuration root; a missing section gives null.
            var sectionNode = _xmlDoc?.SelectSingleNode("/configuration/" + sectionName);
            var node = sectionNode?.Attributes?[propertyName];
            // A missing section or a missing attribute both return `defaultValue` instead of
            // throwing.
            if (node == null)
            {
                return defaultValue;
            }

            var value = sectionNode.Attributes[propertyName].Value;
            // Converts with the current culture; "42" with T=int gives 42, and text that cannot be
            // converted throws.
            return value != null ? (T) Convert.ChangeType(value, typeof(T)) : defaultValue;
        }

        private void InitWatcher()
        {
            var fileInfo = new FileInfo(_filePath);

            // Watches only this file name in its directory and reacts only to last-write changes.
            _configFileWatcher= new FileSystemWatcher(fileInfo.DirectoryName, fileInfo.Name)
            {
                NotifyFilter = NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };

            _configFileWatcher.Changed += ConfigFileWatcher_Changed;
        }

        private void ConfigFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Does not reload here; the reparse is deferred to the next read.
            _isCurrent = false;
        }

        private void ReadFile()
        {
            // With a null resolver, loading does not fetch external resources referenced by the
            // document.
            _xmlDoc = new XmlDocument { XmlResolver = null };
            _xmlDoc.Load(_filePath);
            _isCurrent = true;
        }

        public bool IsInitialized => true;

        public string ApplicationBasePath => null;

        public bool GetBoolean(string key, bool defaultVal)
        {
            throw new NotSupportedException();
        }

        public int GetInt(string key, int defaultVal)
        {
            throw new NotSupportedException();
        }

        public string this[string key]
        {
            get { throw new NotSupportedException(); }
        }

        private string ApplicationBinFolder
        {
            get
            {
                var appDomain = AppDomain.CurrentDomain;
                var appDomainBase = appDomain.BaseDirectory;
                // For example, a base directory of C:\app\web\ resolves one level up to C:\app\
                // and returns C:\app\bin.
                var appRoot = Path.GetFullPath(Path.Combine(appDomainBase, @"..\"));
                return Path.Combine(appRoot, "bin");
            }
        }
    }
}
