using System;
using System.IO;
using System.Xml;

namespace talnerex.SPS.Config
{
    /// <summary>
    /// Wrapper class which gets information from the configuration section handler
    /// the information is cached one only updated if changes are made to the file
    /// </summary>
    public class ApplicationConfigData : IDisposable
    {
        #region properties

        /// <summary>
        /// Values are read once from the section and re-read from the configuration file only after
        /// the watcher reports a change.
        /// </summary>
        public string ApplicationBasePath { get; private set; }

        #region private data members
        
        private readonly string _configSectionElementName;

        /// <summary>
        /// Cleared by the watcher events and checked on each property read, so a reload happens
        /// lazily on the next read rather than when the file changes.
        /// </summary>
        private bool _configIsCurrent;
        private bool _useEncryption;

        protected FileSystemWatcher ConfigWatcher;

        #endregion private data member

        #endregion properties

        #region constructors

        /// <summary>
        /// Constructor that processes the config for application base path
        /// which is used to setup a data directory when the application is a
        /// web application
        /// </summary>
        /// <param name="configSection">Xml element passed from the configuration handler .Create method</param>
        public ApplicationConfigData(XmlElement configSection)
        {
            if (configSection == null) throw new ArgumentNullException("configSection");

            // Kept so LoadConfig can find the same section again in the re-read file.
            _configSectionElementName = configSection.Name;
            _useEncryption = false;
            _configIsCurrent = true;
            LoadXml(configSection);

            SetupFileSystemWatcher();
        }

        #endregion constructors

        #region properties

        #region public boolean bool UseEncryption

        /// <summary>
        /// Flag from the configuration to specify encryption used for login details
        /// </summary>
        public bool UseEncryption
        {
            get
            {
                // If the reload throws, the flag stays false, so every later read retries the
                // reload.
                if (!_configIsCurrent) LoadConfig();

                return _useEncryption;
            }
        }

        #endregion property bool UseEncryption

        #endregion properties

        #region private methods

        public void SetupFileSystemWatcher()
        {
            FileInfo configFile = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            //Get directory and file name for watching
            var configDir = configFile.DirectoryName;
            var configFileName = configFile.Name;

            try
            {
                // The watcher covers only the application configuration file. Created is handled
                // too, so a file that is replaced rather than edited still triggers a reload.
                ConfigWatcher = new FileSystemWatcher(configDir);
                ConfigWatcher.Changed += configWatcher_Changed;
                ConfigWatcher.Created += configWatcher_Created;
                ConfigWatcher.Filter = configFileName;
                ConfigWatcher.NotifyFilter = NotifyFilters.LastWrite;
                ConfigWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                // Any setup failure is rethrown as FileNotFoundException, with the original
                // exception kept as the inner exception.
                throw new FileNotFoundException("Unable to initialize FileSystemWatcher for configuration file", ex);
            }
        }

        private void LoadXml(XmlElement configSection)
        {
            // An attribute that is missing leaves the earlier value in place, so removing an
            // attribute before a reload keeps its old value.
            if (configSection.Attributes["applicationBasePath"] != null)
            {
                ApplicationBasePath = configSection.Attributes["applicationBasePath"].Value;
            }

            //Check Encryption option if not null
            if (configSection.Attributes["encryption"] != null)
            {
                // The check ignores case, so "True" or "TRUE" enables encryption. Any other value
                // disables it.
                _useEncryption = configSection.Attributes["encryption"].Value.ToUpper() == "TRUE";
            }

            _configIsCurrent = true;
        }

        private void LoadConfig()
        {
            var configDoc = new XmlDocument();
            configDoc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            var nList = configDoc.GetElementsByTagName(_configSectionElementName);
            // The file must contain exactly one element with this name. Zero or several elements
            // throw.
            if (nList.Count != 1)
                throw new InvalidOperationException("There must be exactly only configuration element named " + _configSectionElementName +
                                                    " in the application configuration file");

            LoadXml((XmlElement) nList[0]);
        }

        #endregion private methods

        #region event handlers

        private void configWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            _configIsCurrent = false;
        }

        private void configWatcher_Created(object sender, FileSystemEventArgs e)
        {
            _configIsCurrent = false;
        }

        #endregion event handlers

        #region IDisposable Members

        /// <summary>
        /// General dispose routine to clean up file watcher resources
        /// </summary>
        public void Dispose()
        {
            if (ConfigWatcher != null)
            {
                ConfigWatcher.Changed -= configWatcher_Changed;
                ConfigWatcher.Created -= configWatcher_Created;
                ConfigWatcher.Dispose();
            }
        }

        #endregion IDisposable Members
    }
}
