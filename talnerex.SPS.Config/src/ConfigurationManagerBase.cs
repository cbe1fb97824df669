/*
 * Finds a configuration file for an assembly or an explicit path, hands it to the
 * WatchedFileSingleton base, and opens it through ConfigurationManager as a mapped exe
 * configuration. The candidate paths are fixed at construction. After that, GetSection reopens the
 * file whenever the inherited IsConfigFileCurrent flag is false, and SaveChanges writes back the
 * configuration that was opened last. A .Config.Ref file in the bin folder is considered only when
 * useRefFile is set and neither the assembly's own .Config file nor its bin-folder copy exists.
 */
using System.IO;
using System.Reflection;
using System.Configuration;

namespace talnerex.SPS.Config
{
    public abstract class ConfigurationManagerBase : WatchedFileSingleton
    {
        private Configuration _config;
        private string _filePath;
        private string _alternativeFilePath;

        protected ConfigurationManagerBase(Assembly assembly, bool useRefFile = false)
        {
            if (assembly == null)
            {
                throw new System.ArgumentNullException("assembly");
            }

            Init(assembly, useRefFile);
        }

        protected ConfigurationManagerBase(string filePath)
        {
            _filePath = filePath;
            Init();
        }

        private void Init(Assembly assembly, bool useRefFile)
        {
            // Example: for /app/lib/Foo.dll the first candidate is /app/lib/Foo.dll.Config.
            _filePath = assembly.Location + ".Config";
            if (!File.Exists(_filePath))
            {
                // Falls back to the same file name inside Provider.Instance.ApplicationBinFolder,
                // for example <bin>/Foo.dll.Config.
                var name = Path.GetFileName(assembly.Location);
                var folder = Provider.Instance.ApplicationBinFolder;
                _filePath = Path.GetFullPath(Path.Combine(folder, name + ".Config"));

                // The alternative path is only recorded here, not checked; it stays null unless
                // both candidates are missing and useRefFile is set.
                if (!File.Exists(_filePath) & useRefFile)
                {
                    _alternativeFilePath = Path.GetFullPath(Path.Combine(folder, name + ".Config.Ref"));
                }
            }

            Init();
        }
        
        private void Init()
        {
            if (File.Exists(_filePath))
            {
                Initialize(_filePath);
            }
            else
            {
                // File.Exists returns false for a null path, so when there is neither a primary
                // file nor an alternative, the base initialization is skipped and only InitConfig
                // runs.
                if (File.Exists(_alternativeFilePath))
                {
                    // The directory comes from the .Ref path but the file name comes from the
                    // primary path, so the base receives <bin> and Foo.dll.Config rather than the
                    // .Ref name.
                    InitializeForPath(Path.GetDirectoryName(_alternativeFilePath), Path.GetFileName(_filePath));
                }
            }

            InitConfig();
        }

        /// <summary>
        /// Picks the primary file while it exists or when no alternative was recorded; otherwise it
        /// picks the .Ref file, whether or not that file exists.
        /// </summary>
        private string CurrentFilePath => File.Exists(_filePath) || string.IsNullOrEmpty(_alternativeFilePath)
            ? _filePath
            : _alternativeFilePath;

        private void InitConfig()
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = CurrentFilePath };
            _config =
                ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            // Marks the freshly opened configuration as current, so GetSection does not reopen it
            // until the flag is cleared again.
            IsConfigFileCurrent = true;
        }

        public ConfigurationSection GetSection(string sectionName)
        {
            if (!IsConfigFileCurrent)
            {
                InitConfig();
            }
            // Returns the section from the cached configuration, or null when no section with that
            // name is declared or nothing was opened.
            return _config?.GetSection(sectionName);
        }

        public void SaveChanges()
        {
            // Modified saves only the settings that changed, writing to the file that InitConfig
            // opened last.
            _config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
