/*
 * Serves application settings from one process-wide instance, with keys of the form
 * "element-attribute" that map to attributes in the SPS.config XML file. Reads ask the system
 * configuration reader first and fall back to the in-memory file data, which is reloaded once the
 * file watcher in the base class marks it stale. In wrapper mode reads and writes go to an
 * external source instead. Writes update the reader and the in-memory data, then merge them into
 * the file. Connection-string values are decrypted on first read and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Valnonex.Common.Configuration;
using talnerex.SPS.Config.Encryption;
using static talnerex.SPS.Config.DefaultSystemConfigurationReader;

namespace talnerex.SPS.Config
{
  /// <summary>
  /// Inherits the file watcher, whose events clear IsConfigFileCurrent so the Data getter reloads
  /// the file on its next access.
  /// </summary>
  public class Provider : WatchedFileSingleton
  {
    #region Fields

    /// <summary>
    /// Guards creation of the singleton in Instance.
    /// </summary>
    private static readonly object InitializerObject = new object();
    /// <summary>
    /// Guards reloading in Data and the call to the base Initialize.
    /// </summary>
    private static readonly object DataLock = new object();
    /// <summary>
    /// Serializes writes of the configuration file.
    /// </summary>
    private static readonly object UpdateLock = new object();
    /// <summary>
    /// Keyed case-sensitively by setting key. A key such as "talnerex.SPS.DataLayer-connectString"
    /// contains "connectstring" and is cached after decryption. No shown code removes entries, so
    /// the first decrypted value is returned from then on, even after the file or reader changes.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> ConnectionStringCache = new ConcurrentDictionary<string, string>();
    private readonly IConfigSecurityEntityFactory _configSecurityEntities = new ConfigSecurityEntityFactory();
    /// <summary>
    /// Replaced by StartConfigurationObservation when the engine supplies a reader; otherwise the
    /// default reader stays.
    /// </summary>
    private ISystemConfigurationReader _systemConfigurationReader;
    /// <summary>
    /// Volatile so that the unlocked null check in Instance sees a fully built instance.
    /// </summary>
    private static volatile Provider _instance;
    /// <summary>
    /// Non-null means wrapper mode, which routes every read and write to this source.
    /// </summary>
    private ISpsConfigSource _externalSource;
    #region OverrideValues

    private string _overrideApplicationBasePath;
    private string _overrideApplicationBinFolder;
    private string _overrideConfigurationFileName;

    /// <summary>
    /// Replaced as a whole on each successful reload, never emptied by a reload.
    /// </summary>
    private IDictionary<string, string> _data = CreateDataContainer();
    /// <summary>
    /// Evaluated once on first use; later changes to the installation type setting are not seen.
    /// </summary>
    private readonly Lazy<bool> _isContainerLazy;
    public event EventHandler OnSystemConfigurationChanged;
    public event EventHandler OnGlobalConfigurationChanged;

    #endregion OverrideValues

    #endregion Fields

    #region C'Tors

    /// <summary>
    /// Raised when an override base path or file name replaces a different non-blank value.
    /// </summary>
    public event EventHandler Invalidated = (_,__) => {};

    protected Provider()
    {
      _systemConfigurationReader = new DefaultSystemConfigurationReader();
      // Deferred because GetInt goes through Settings, which is Instance; evaluating it during
      // construction would re-enter Instance before the singleton is assigned.
      _isContainerLazy = new Lazy<bool>(() => GetInt(MatrixInstallationType, 0) == (int)InstallationType.Container);
    }

    /// <summary>
    /// Double-checked reload: the unlocked check skips the lock while the file is current, and the
    /// check inside the lock stops a waiting thread from reloading a second time.
    /// </summary>
    private IDictionary<string, string> Data
    {
      get
      {
        if (!IsConfigFileCurrent)
        {
          lock (DataLock)
          {
            if (IsConfigFileCurrent) return _data;
            // check if Provider was properly initialized.
            // this is required otherwise _filePath will be null and loading data will fail.
            if (!isInitialized)
            {
              Initialize();
            }
            // ReadConfigurationData throws if the file can't be opened or has duplicate elements,
            // leaving the flag false so the next access tries again.
            var newData = ReadConfigurationData();

            // An empty result keeps the earlier data but still marks the file current, so it is
            // not read again until the watcher reports a change.
            if (newData.Count > 0)
            {
              _data = newData;
            }
            IsConfigFileCurrent = true;
          }
        }
        return _data;
      }
    }

    private bool IsWrapperMode => _externalSource != null;

    /// <summary>
    /// Marks the provider initialized so Data never tries to open SPS.config; ResetWrapperMode
    /// clears the source but leaves that flag set.
    /// </summary>
    public void InitializeAsWrapper(ISpsConfigSource externalSource)
    {
      _externalSource = externalSource ?? throw new ArgumentNullException(nameof(externalSource));
      isInitialized = true;
    }

    public void StartConfigurationObservation(ISPSConfigurationEngine engine)
    {
      // Cache the system configuration reader for SPS.config-File Load
      if (engine == null)
      {
        throw new ArgumentNullException(nameof(engine));
      }
      // Engine events are forwarded, so subscribers of this provider get the engine's sender and
      // arguments; each call adds another forwarding pair.
      engine.OnSystemConfigurationChanged += (sender, args) => OnSystemConfigurationChanged?.Invoke(sender, args);
      engine.OnGlobalConfigurationChanged += (sender, args) => OnGlobalConfigurationChanged?.Invoke(sender, args);
      engine.Start();
      // Set cached SystemConfigurationReader From Registry/XML
      var reader = engine.Factory.GetSystemConfigurationReaders().FirstOrDefault();
      // Only the first reader is used, and no reader keeps the current one.
      if (reader != null)
      {
        _systemConfigurationReader = reader;
      }
    }

    public void ResetWrapperMode()
    {
      _externalSource = null;
    }

    #region OverrideProperties
    /// <summary>
    /// A trailing backslash is added, so "C:\App" and "C:\App\" count as the same path; the value
    /// must not be null. Invalidated fires only when a non-blank earlier value is replaced by a
    /// different one, so the first assignment is silent.
    /// </summary>
    public string OverrideApplicationBasePath
    {
      get => _overrideApplicationBasePath;
      set
      {
        var absolutePath = value;
        if (!absolutePath.EndsWith("\\"))
        {
          absolutePath = $"{absolutePath}\\";
        }
        if (!String.IsNullOrWhiteSpace(_overrideApplicationBasePath) && _overrideApplicationBasePath != absolutePath)
        {
          _overrideApplicationBasePath = absolutePath;
          Invalidated?.Invoke(this, null);
        }
        else
        {
          _overrideApplicationBasePath = absolutePath;
        }
      }
    }

    /// <summary>
    /// Same trailing-backslash rule as the base path, but no Invalidated event.
    /// </summary>
    public string OverrideApplicationBinFolder
    {
      get => _overrideApplicationBinFolder;
      set
      {
        var absolutePath = value;
        if (!absolutePath.EndsWith("\\"))
        {
          absolutePath = $"{absolutePath}\\";
        }
        _overrideApplicationBinFolder = absolutePath;
      }
    }

    /// <summary>
    /// Same change rule as the base path, without any normalization of the name.
    /// </summary>
    public string OverrideConfigurationFileName
    {
      get => _overrideConfigurationFileName;
      set
      {
        if (!String.IsNullOrWhiteSpace(_overrideConfigurationFileName) && _overrideConfigurationFileName != value)
        {
          _overrideConfigurationFileName = value;
          Invalidated?.Invoke(this, null);
        }
        else
        {
          _overrideConfigurationFileName = value;
        }
      }
    }
    #endregion OverrideProperties

    /// <summary>
    /// Priority is the override, then the applicationConfigurationManagement section, then the
    /// relative path "..\".
    /// </summary>
    public string ApplicationBasePath
    {
      get
      {
        //Ermöglicht es alternative Properteis beim DezES AppServer anzeigen
        if (OverrideApplicationBasePath != null)
        {
          return OverrideApplicationBasePath;
        }
        if (GetConfigSettings() != null)
        {
          // no fallback to /bin - if this config element is set but points to not existing directory, we want to fail!
          return GetConfigSettings().ApplicationBasePath;
        }
        return @"..\";
      }
    }

    public string ApplicationBinFolder
    {
      get
      {
        if (OverrideApplicationBinFolder != null)
        {
          return OverrideApplicationBinFolder;
        }

        // Before initialization this falls back to the folder of the running assembly instead of
        // base path plus "bin".
        return Instance.IsInitialized
          ? Path.Combine(Instance.ApplicationBasePath, "bin")
          : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }
    }

    private const string MatrixInstallationType = "Valnonex.InstallationType";
    public bool IsContainer => _isContainerLazy.Value;

    /// <summary>
    /// Does nothing in wrapper mode. Otherwise it starts watching ConfigFilePath and wraps any
    /// failure, including a missing file, in a general Exception.
    /// </summary>
    public void Initialize()
    {
      lock (DataLock)
      {
        if (IsWrapperMode) return;
        try
        {
          Initialize(ConfigFilePath);
        }
        catch (Exception exception)
        {
          throw new Exception("Cannot open SPS.config file.", exception);
        }

      }
    }

    #endregion C'Tors

    #region Properties

    /// <summary>
    /// The constructor is protected, so this lazily created instance is the normal way to reach a
    /// provider.
    /// </summary>
    public static Provider Instance
    {
      get
      {
        if (_instance != null) return _instance;
        lock (InitializerObject)
        {
          if (_instance == null)
          {
            _instance = new Provider();
          }
        }
        return _instance;
      }
    }

    #endregion Properties

    #region Read Configuration

    /// <summary>
    /// Null when the application's own config has no such section; every caller checks for that.
    /// </summary>
    protected static ApplicationConfigData GetConfigSettings()
    {
      return (ApplicationConfigData)ConfigurationManager.GetSection("applicationConfigurationManagement");
    }

    /// <summary>
    /// The section's base path, resolved against the AppDomain base directory, wins over the
    /// override base path; with neither, the bare file name resolves against the current directory.
    /// Example: base directory "C:\site\" and ApplicationBasePath "..\app" give
    /// "C:\app\bin\SPS.config".
    /// </summary>
    public string ConfigFilePath
    {
      get
      {
        var configurationFileName = "SPS.config";

        if (_instance?.OverrideConfigurationFileName != null)
        {
          configurationFileName = _instance.OverrideConfigurationFileName;
        }

        if (GetConfigSettings() != null)
        {
          var absoluteAppPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GetConfigSettings().ApplicationBasePath));
          return Path.Combine(absoluteAppPath, "bin", configurationFileName);
        }
        if (_instance?.OverrideApplicationBasePath != null)
        {
          return Path.Combine(_instance.OverrideApplicationBasePath, "bin", configurationFileName);
        }
        return configurationFileName;
      }
    }

    /// <summary>
    /// False when the section is missing.
    /// </summary>
    public static bool ConfigUseEncryption => GetConfigSettings() != null && GetConfigSettings().UseEncryption;

    public static Provider Settings => Instance;
    #endregion Read Configuration

    #region Write Configuration

    /// <summary>
    /// Records where a value came from, which selects the decryption key: file and wrapper values
    /// use the machine key, reader values the cryptography key.
    /// </summary>
    private sealed class ConfigurationValueSource
    {
      public string Value { get; set; }
      public bool IsConfigFile { get; set; }
    }

    public string GetString(string key, string defaultVal)
    {
      if (IsWrapperMode)
        return _externalSource.GetString(key, defaultVal);
      // The indexer value, or else the default, is the reader's fallback, so a reader value still
      // wins over the file.
      return _systemConfigurationReader.GetString(key, Settings[key] ?? defaultVal);
    }

    public bool GetBoolean(string key, bool defaultVal)
    {
      if (IsWrapperMode)
        return _externalSource.GetBoolean(key, defaultVal);
      // A missing or empty value gives the default; anything else must pass bool.TryParse, such as
      // "true" or "False", or InvalidCastException is thrown.
      var value = _systemConfigurationReader.GetString(key, Settings[key]);
      if (!string.IsNullOrEmpty(value))
      {
        if (bool.TryParse(value, out var boolValue))
        {
          return boolValue;
        }
        throw new InvalidCastException();
      }
      return defaultVal;
    }

    public int GetInt(string key, int defaultVal)
    {
      if (IsWrapperMode)
        return _externalSource.GetInt(key, defaultVal);
      var value = _systemConfigurationReader.GetString(key, Settings[key]);
      if (!string.IsNullOrEmpty(value))
      {
        try
        {
          // int.Parse uses the current culture; format and overflow errors both become an
          // InvalidCastException with no inner exception.
          return int.Parse(value);
        }
        catch
        {
          throw new InvalidCastException();
        }
      }
      return defaultVal;
    }

    public string this[string key]
    {
      get
      {
        // A reader value takes priority over file data, and IsConfigFile records which one
        // answered.
        var result = new ConfigurationValueSource();
        if (IsWrapperMode)
        {
          result.Value = _externalSource.GetString(key, null);
          result.IsConfigFile = true;
        }
        else
        {
          var registryValue = _systemConfigurationReader.GetString(key, null);

          if (registryValue != null)
          {
            result.Value = registryValue;
            result.IsConfigFile = false;
          }
          else
          {
            // Going through Data here is what triggers a reload after the file changed.
            result.Value = Data.TryGetValue(key, out var value) ? value : null;
            result.IsConfigFile = true;
          }
        }

        // Do not cache non connection string values, nor a missing or empty one.
        if (!String.IsNullOrWhiteSpace(result.Value) && (key.LastIndexOf("connectstring", StringComparison.OrdinalIgnoreCase) != -1 || 
            key.LastIndexOf("connectionstring", StringComparison.OrdinalIgnoreCase) != -1))
          return ConnectionStringCache.GetOrAdd(key, (k) => UnprotectConnectionString(result.Value, result.IsConfigFile));
        
        return result.Value;
      }
      set
      {
        // Wrapper mode skips the key check and the file write.
        if (IsWrapperMode)
        {
          _externalSource.SetString(key, value);
          return;
        }

        // Keys must have exactly one '-', e.g. "talnerex.SPS.DataLayer-connectString"; it
        // separates element and attribute names.
        if (key.Split(new[] { '-' }).Length != 2)
        {
          throw new ConfigurationErrorsException(
            "Cannot set configuration setting. Setting keys must be concatenated out of the element name and the setting name p.e. 'talnerex.SPS.DataLayer-connectString'.");
        }

        // We need to set the original value so config encryption will work  
        _systemConfigurationReader.SetString(key, Data[key] = value);
        // The whole in-memory data set, not only the changed key, is merged into the file. The
        // connection-string cache is not touched, so a cached connection string keeps its earlier
        // value. The write also fires the watcher, so the next read reloads the file.
        lock (UpdateLock)
        {
          WriteConfigurationData(Data, false);
        }
      }
    }

    /// <summary>
    /// File-sourced values use the machine-store protector, others the key-file protector; only the
    /// password inside the string changes.
    /// </summary>
    public string ProtectConnectionString(string connectionString, bool configFileSource = true)
    {
      var entity = _configSecurityEntities.GetConnectionStringEntity();

      return configFileSource ? entity.EncryptWithMachineKey(connectionString) : entity.EncryptWithCryptographyKey(connectionString);
    }

    /// <summary>
    /// Must get the same configFileSource flag that was used to protect the string, or the other
    /// key is tried.
    /// </summary>
    public string UnprotectConnectionString(string connectionString, bool configFileSource = true)
    {
      var entity = _configSecurityEntities.GetConnectionStringEntity();

      return configFileSource ? entity.DecryptWithMachineKey(connectionString) : entity.DecryptWithCryptographyKey(connectionString);
    }

    /// <summary>
    /// Keys are checked while items are applied, so a bad key throws after earlier items are
    /// already in the reader and in memory, and the file is not written.
    /// </summary>
    public void SetValues(IDictionary<string, string> items)
    {
      if (IsWrapperMode)
      {
        foreach (var item in items)
        {
          _externalSource.SetString(item.Key, item.Value);
        }
      }
      else
      {
        foreach (var item in items)
        {
          if (item.Key.Split(new[] { '-' }).Length != 2)
          {
            throw new ConfigurationErrorsException(
              "Cannot set configuration setting. Setting keys must be concatenated out of the element name and the setting name p.e. 'talnerex.SPS.DataLayer-connectString'. Key: " + item.Key);
          }
          // We need to set the original value so config encryption will work
          _systemConfigurationReader.SetString(item.Key, Data[item.Key] = item.Value);
        }

        lock (UpdateLock)
        {
          WriteConfigurationData(Data, false);
        }
      }
    }

    /// <summary>
    /// Removes from memory, then from the file, and only if the file changed, from the reader. It
    /// returns false when the key was not in memory, even if the reader holds it. Only the removed
    /// key is passed to the writer, so other attributes stay.
    /// </summary>
    public bool Remove(string key)
    {
      if (IsWrapperMode)
        return _externalSource.Remove(key);

      var result = false;
      lock (UpdateLock)
      {
        if (Data.Remove(key))
        {
          result = WriteConfigurationData(new Dictionary<string, string> { { key, string.Empty } }, true);
        }
      }
      if (result)
      {
        return _systemConfigurationReader.Remove(key);
      }
      return false;
    }

    /// <summary>
    /// Loads the file fresh each time and saves it only when WriteHashToXml reports a change.
    /// </summary>
    private bool WriteConfigurationData(IDictionary<string, string> data, bool isRemove)
    {
      var doc = new XmlDocument();
      using (var fs = File.OpenRead(ConfigFilePath))
      {
        doc.Load(fs);
        fs.Close();
      }
      var result = WriteHashToXml(doc.DocumentElement, data, isRemove);
      if (result)
        ConfigWriter.WriteDocument(doc, ConfigFilePath);
      return result;
    }

    /// <summary>
    /// Takes the first configuration element anywhere in the document; when there is none, the null
    /// reaches ValidateXmlSchema, which throws ArgumentNullException.
    /// </summary>
    private IDictionary<string, string> ReadConfigurationData()
    {
      var doc = new XmlDocument();
      XmlElement baseElement;
      try
      {
        using (var fs = File.OpenRead(ConfigFilePath))
        {
          doc.Load(fs);
        }
      }
      catch (Exception ex)
      {
        throw new ConfigurationErrorsException(
          "SPS application configuration file not found." +
          "Check reference file path in web.config. " +
          "The attribute FilePath must point to a valid configuration file p.e. C:\\Program Files\\SPS\\SPSConfiguration.xml." +
          $"ApplicationBasePath = {ApplicationBasePath}, FilePath = {ConfigFilePath}, Error = {ex.Message}", ex);
      }

      baseElement = (XmlElement)doc.GetElementsByTagName("configuration")[0];
      ValidateXmlSchema(baseElement);
      return BuildHashFromXml(baseElement);
    }

    /// <summary>
    /// Rejects the file when the name of any direct child element appears more than once anywhere
    /// under the root, because element-attribute keys would then be ambiguous. All duplicated names
    /// are listed in one message.
    /// </summary>
    private static void ValidateXmlSchema(XmlElement baseElement)
    {
      var errorMsg = new System.Text.StringBuilder();
      var nodeNames = new List<string>();

      if (baseElement == null)
      {
        throw new ArgumentNullException(nameof(baseElement));
      }

      var childNodes = baseElement.ChildNodes;
      foreach (XmlNode node in childNodes)
      {
        if (node.NodeType != XmlNodeType.Element) continue;
        var foundNodes = baseElement.GetElementsByTagName(node.Name);
        if (foundNodes.Count > 1)
        {
          if (!nodeNames.Contains(node.Name))
          {
            nodeNames.Add(node.Name);
          }
        }
      }

      if (nodeNames.Count > 0)
      {
        foreach (var nodeName in nodeNames)
        {
          errorMsg.AppendFormat("More than one element with the {0} name exists in {1}.\n", nodeName, Instance.ConfigFilePath);
        }
        throw new ConfigurationErrorsException(errorMsg.ToString());
      }
    }

    /// <summary>
    /// Each key is split at its first '-', so "A-b" gives element "A" and attribute "b". Exactly
    /// one match is updated. Zero or several matches append a new element to the root when setting,
    /// and skip the key when removing. With encryption on, every value written is encrypted with
    /// the machine key. The result is true if anything changed.
    /// </summary>
    private bool WriteHashToXml(XmlElement baseElement, IDictionary<string, string> newData, bool isRemove)
    {
      var result = false;
      foreach (var key in newData.Keys)
      {
        var elementName = key.Split(new[] { '-' }, 2)[0];
        var attributeName = key.Split(new[] { '-' }, 2)[1];
        var foundElements = baseElement.GetElementsByTagName(elementName);

        XmlElement xmlElement;
        if (foundElements.Count == 1)
        {
          xmlElement = (foundElements[0] as XmlElement);
        }
        else
        {
          if (isRemove)
            continue;

          xmlElement = baseElement.OwnerDocument.CreateElement(elementName);
          baseElement.AppendChild(xmlElement);
          result = true;
        }

        if (isRemove)
        {
          if (xmlElement.GetAttributeNode(attributeName) != null)
          {
            result = true;
            xmlElement.RemoveAttribute(attributeName);
          }
        }
        else
        {
          var newValue = newData[key];
          if (ConfigUseEncryption)
          {
            // value encryption
            try
            {
              newValue = _configSecurityEntities.GetAttributeEntity().EncryptWithMachineKey(newValue);
            }
            catch (Exception exception)
            {
              throw new ConfigurationErrorsException("Failed to apply cryptographic data protector.", exception);
            }
          }
          xmlElement.SetAttribute(attributeName, newValue);
          result = true;
        }
      }
      return result;
    }

    /// <summary>
    /// Turns each attribute of every direct child element into an "element-attribute" key. With
    /// encryption on, values are decrypted with the machine key, and non-Base64 values skip
    /// decryption, so plain values still load.
    /// </summary>
    private IDictionary<string, string> BuildHashFromXml(XmlElement baseElement)
    {
      var data = CreateDataContainer();

      foreach (XmlNode node in baseElement.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element)
          continue;

        // load node elements
        var elementNode = (XmlElement)node;

        // Read property nodes
        foreach (XmlAttribute attributeNode in elementNode.Attributes)
        {
          var value = attributeNode.Value;
          if (ConfigUseEncryption)
          {
            value = _configSecurityEntities.GetAttributeEntity().DecryptWithMachineKey(value);
          }

          data[elementNode.Name + '-' + attributeNode.Name] = value;
        }
      }
      return data;
    }

    /// <summary>
    /// Case-insensitive, so "Element-Attr" and "element-attr" are one key in memory, though XML
    /// names in the file are case-sensitive.
    /// </summary>
    private static Dictionary<string, string> CreateDataContainer() => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    #endregion Write Configuration
  }

  #region WatchedFileSingleton
  /// <summary>
  /// Watches a single file for writes and creation and clears IsConfigFileCurrent on each event;
  /// Provider checks that flag to decide when to reload.
  /// </summary>
  public class WatchedFileSingleton
  {
    #region Fields

    /// <summary>
    /// Set by InitializeForPath, or directly by the provider's wrapper mode.
    /// </summary>
    protected bool isInitialized;

    /// <summary>
    /// False means the in-memory data must be loaded again from the file.
    /// </summary>
    protected bool IsConfigFileCurrent;
    protected string FilePath;
    protected FileSystemWatcher ConfigFileWatcher;

    #endregion Fields

    #region C'Tors

    public event EventHandler Changed = (_,__) => {};

    protected WatchedFileSingleton()
    {
      isInitialized = false;
      IsConfigFileCurrent = false;
    }

    #endregion C'Tors

    #region Properties

    public virtual bool IsInitialized => isInitialized;

    #endregion Properties

    #region Private Methods

    /// <summary>
    /// Throws when the file does not exist, so a file that will only be created later can't be
    /// watched through this method.
    /// </summary>
    public virtual void Initialize(string filePath)
    {
      if (!File.Exists(filePath))
      {
        throw new Exception("The file being monitored does not exist! Path = '" + filePath + "'.");
      }

      var fileInfo = new FileInfo(filePath);

      FilePath = filePath;
      var path = fileInfo.DirectoryName;
      var file = fileInfo.Name;

      InitializeForPath(path, file);
    }

    /// <summary>
    /// An existing watcher is reused with its handlers detached first, so they are never attached
    /// twice; only its file filter changes, not its directory.
    /// </summary>
    public void InitializeForPath(string path, string file)
    {
      if (ConfigFileWatcher != null)
      {
        ConfigFileWatcher.Changed -= configFileWatcher_Changed;
        ConfigFileWatcher.Created -= configFileWatcher_Created;
      }
      else
      {
        ConfigFileWatcher = new FileSystemWatcher(path);
      }

      ConfigFileWatcher.Filter = file;
      ConfigFileWatcher.Changed += configFileWatcher_Changed;
      ConfigFileWatcher.Created += configFileWatcher_Created;
      ConfigFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
      ConfigFileWatcher.EnableRaisingEvents = true;
      isInitialized = true;
      // Marks data stale so the next read loads the file.
      IsConfigFileCurrent = false;
    }

    private void configFileWatcher_Changed(object sender, FileSystemEventArgs e)
    {
      OnChanged();
    }

    private void configFileWatcher_Created(object sender, FileSystemEventArgs e)
    {
      OnChanged();
    }

    /// <summary>
    /// Watcher events arrive on thread-pool threads, and one save can raise several events; each
    /// one just clears the flag again and raises Changed.
    /// </summary>
    protected virtual void OnChanged()
    {
      IsConfigFileCurrent = false;
      Changed?.Invoke(this, new EventArgs());
    }

    #endregion Private Methods
  }
  #endregion WatchedFileSingleton
}
