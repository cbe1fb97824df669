/*
 * Provides three pieces of data-layer infrastructure: sequential GUIDs with an optional SQL Server
 * byte order, a cached key/value configuration store, and a DataSet wrapper with several
 * serialization formats. SPSConfigurationEngine polls the database every five seconds. On each
 * poll it sums the TimeStamp columns of the tables behind the registered configuration readers and
 * raises a changed event when that sum moves. SPSConfigurationReader loads one configuration table
 * plus a fixed set of extra values into a concurrent dictionary through Reload, and writes back
 * through a shared lock. SPSDataBase keeps a DataSet and rebuilds it from a compact surrogate
 * string, from remoting data or from XML.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Valnonex.Common;
using Valnonex.Common.Configuration;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Schema;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Helper class for sequential GUID generation.
    /// </summary>
    public static class SequentialGuid
    {
        /// <summary>
        /// Generates sequential guid without specific SQL Server ordering (follows .Net Core order)
        /// </summary>
        /// <returns>Sequentially generated guid</returns>
        public static Guid NewDotNetGuid()
        {
            // Each call takes its value from the SequentialGuid library's shared generator
            // instance.
            return global::SequentialGuid.SequentialGuidGeneratorBase<global::SequentialGuid.SequentialGuidGenerator>.Instance.NewGuid();
        }

        /// <summary>
        /// Generates sequential guid with SQL Server ordering
        /// </summary>
        /// <returns>Sequentially generated guid</returns>
        public static Guid NewSqlGuid()
        {
            // Uses the same generator as NewDotNetGuid; the only difference is the byte layout
            // produced by SetSortOrder.
            return SetSortOrder(NewDotNetGuid());
        }

        /// <summary>
        /// Converts value to MS SQL Server sortable format.
        /// </summary>
        /// <param name="guid">Guid to convert</param>
        /// <returns>Out of guid value for sql server</returns>
        public static Guid SetSortOrder(Guid guid)
        {
            // The loop reads from a separate copy because it overwrites the array in place.
            // Without the copy, position 3 would read position 0 after it had already been
            // replaced with the original byte 3.
            byte[] value = guid.ToByteArray();
            byte[] swap = new byte[16];
            value.CopyTo(swap, 0);
            // Only the first ten map entries are read, so bytes 10 to 15 keep the positions
            // ToByteArray gave them.
            for (int index = 0; index < 10; ++index)
            {
                // Traced: position 0 takes byte 3, 1 takes 2, 2 takes 1 and 3 takes 0, which
                // reverses the first four bytes; positions 4–5, 6–7 and 8–9 each swap their pair.
                value[index] = swap[SqlOrderMap[index]];
            }

            guid = new Guid(value);

            return guid;
        }

        /// <summary>
        /// Index map read by SetSortOrder: entry i names the source byte for position i.
        /// </summary>
        private static readonly int[] SqlOrderMap = new int[] { 3, 2, 1, 0, 5, 4, 7, 6, 9, 8, 15, 14, 13, 12, 11, 10 };
    }

    /// <summary>
    /// Global engine for SPS configurations support.
    /// </summary>
    public class SPSConfigurationEngine : ISPSConfigurationEngine
    {
        #region Fields

        /// <summary>
        /// Shared factory that supplies the current global and system reader lists on every poll.
        /// </summary>
        private readonly ConfigurationDataLayerFactory _factory = ConfigurationDataLayerFactory.Instance;
        /// <summary>
        /// Repeats every 5000 ms, but fires nothing until Start is called.
        /// </summary>
        private readonly System.Timers.Timer _synchronizer = new System.Timers.Timer { AutoReset = true, Interval = 5_000 };
        /// <summary>
        /// The count of zero is a baseline. The first successful poll always has a different
        /// ReadersCount, so it records the version without raising an event.
        /// </summary>
        private ConfigurationVersion _globalConfigurationVersion = new ConfigurationVersion { AggregatedVersion = long.MinValue, ReadersCount = 0 };
        private ConfigurationVersion _systemConfigurationVersion = new ConfigurationVersion { AggregatedVersion = long.MinValue, ReadersCount = 0 };

        private static readonly ILog _log = LogFactory.GetLog(typeof(SPSConfigurationEngine));

        #endregion

        #region Properties

        /// <summary>
        /// Get the configuration factory used by current configuration engine.
        /// </summary>
        public ConfigurationDataLayerFactory Factory => _factory;

        #endregion

        #region Events

        public event EventHandler OnGlobalConfigurationChanged;
        public event EventHandler OnSystemConfigurationChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize new <see cref="SPSConfigurationEngine"/> instance.
        /// </summary>
        [CLSCompliant(false)]
        public SPSConfigurationEngine()
        {
            // Subscribed here, but polling begins only with Start.
            _synchronizer.Elapsed += OnSynchronization;
        }

        #endregion

        #region Methods

        private void OnSynchronization(object sender, ElapsedEventArgs e)
        {
            RunSynchronization();
        }

        /// <summary>
        /// Start the manager to support configurations synchronization.
        /// </summary>
        public void Start()
        {
            // Elapsed is raised on thread-pool threads, so both change events reach their handlers
            // on those threads.
            _synchronizer.Start();
        }

        private void RunSynchronization()
        {
            Action[] invokes =
            {
                SyncSystemConfigurations,
                SyncGlobalConfigurations,
            };

            // Runs both syncs concurrently and waits for both to finish. They write separate
            // version fields and raise separate events.
            Parallel.ForEach(invokes, run => run?.Invoke());
        }

        private void SyncGlobalConfigurations()
        {
            // A null reader list is treated as empty, which makes TryGetVersion fail and resets
            // the baseline.
            var readers = _factory.GetGlobalConfigurationReaders() ?? Array.Empty<IGlobalConfigurationReader>();

            // On failure the MinValue/0 version is stored. After an outage, the next success
            // differs in ReadersCount and only re-baselines, so a change made during the outage
            // raises no event.
            if (!TryGetVersion(readers, out var newVersion))
            {
                _globalConfigurationVersion = newVersion;
            }
            else
            {
                // Raises only when the reader count is unchanged, the sum is positive and the sum
                // differs. Example: 3 readers at 1000, then 3 at 1012, raises; 3 readers, then 4,
                // just stores the new version.
                if (newVersion.ReadersCount == _globalConfigurationVersion.ReadersCount
                    && newVersion.AggregatedVersion > 0
                    && newVersion.AggregatedVersion != _globalConfigurationVersion.AggregatedVersion)
                {
                    OnGlobalConfigurationChanged?.Invoke(this, EventArgs.Empty);
                }

                // The new version is stored whether or not the event fired.
                _globalConfigurationVersion = newVersion;
            }
        }

        /// <summary>
        /// Same protocol as the global sync, applied to the system readers with their own field and
        /// event.
        /// </summary>
        private void SyncSystemConfigurations()
        {
            var readers = _factory.GetSystemConfigurationReaders() ?? Array.Empty<ISystemConfigurationReader>();

            if (!TryGetVersion(readers, out var newVersion))
            {
                _systemConfigurationVersion = newVersion;
            }
            else
            {
                if (newVersion.ReadersCount == _systemConfigurationVersion.ReadersCount
                    && newVersion.AggregatedVersion > 0
                    && newVersion.AggregatedVersion != _systemConfigurationVersion.AggregatedVersion)
                {
                    OnSystemConfigurationChanged?.Invoke(this, EventArgs.Empty);
                }

                _systemConfigurationVersion = newVersion;
            }
        }

        /// <summary>
        /// Returns true only when the query ran and its scalar parsed as a long; on false, version
        /// holds MinValue and a reader count of 0.
        /// </summary>
        private static bool TryGetVersion(IEnumerable<IConfigurationDataLayerReader> readers, out ConfigurationVersion version)
        {
            var aggregatedVersion = long.MinValue;
            version = new ConfigurationVersion { AggregatedVersion = aggregatedVersion, ReadersCount = 0 };
            var success = false;

            try
            {
                // Materialises the sequence once, since it is enumerated for the query and again
                // for the count.
                var safeReaders = readers as IConfigurationDataLayerReader[] ?? readers.ToArray();
                // Emits one subquery per distinct class name. Readers named A, A and B give two
                // SELECTs joined by UNION ALL, yet ReadersCount is still 3.
                var tables = string.Join(" UNION ALL ", safeReaders.Select(c => c.ClassName).Distinct()
                                    .Select(c => $"SELECT SUM(CAST(TimeStamp AS BIGINT)) AS AggregatedVersionPerTable FROM [{c}]"));
                // With no readers the joined text is empty and the database is never contacted.
                if (string.IsNullOrEmpty(tables))
                    return false;

                using (var conn = SPSDataEngine.Instance().M42ConnectionFabric.CreateConnection())
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        // Outer SUM adds the per-table sums into a single number.
                        command.CommandText = $"SELECT SUM(AggregatedVersionPerTable) AS AggregatedVersion FROM ({tables}) AS T";
                        // If every table is empty the SUM is NULL; DBNull's text is empty, so
                        // TryParse fails and the method reports failure.
                        success = long.TryParse(command.ExecuteScalar().ToString(), out aggregatedVersion);
                    }

                    if (success)
                    {
                        version.AggregatedVersion = aggregatedVersion;
                        // Counts readers, including any that share a class name.
                        version.ReadersCount = safeReaders.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including a failed connection open, is logged and reported as
                // failure.
                _log.Error($"Unable to get configuration version due to: {ex.Message}");
                return false;
            }

            return success;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// A new instance is assigned on every sync instead of updating the old one in place.
        /// </summary>
        private class ConfigurationVersion
        {
            public long AggregatedVersion { get; set; }

            public int ReadersCount { get; set; }
        }

        #endregion
    }
    /// <summary>
    /// Provides a set of methods and properties to get SPS configuration key/value pairs.
    /// </summary>
    public class SPSConfigurationReader : ISystemConfigurationReader, IConfigurationDataLayerReader
    {
        #region Properties

        /// <summary>
        /// Classname of the configurations DMF.
        /// </summary>
        public string ClassName => "PDRDwpConfigurationClass";

        /// <summary>
        /// False until a Reload completes its row loop; each Reload sets it false again at its
        /// start.
        /// </summary>
        public bool IsInitialized => _isInitialized;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the boolean value of the SPS configuration element with the specified key.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue = false) => GetValue(key, defaultValue, ConvertHelper.ParseBool);

        /// <summary>
        /// Gets the int value of the SPS configuration element with the specified key.
        /// </summary>
        public int GetInt(string key, int defaultValue = -1) => GetValue(key, defaultValue, ConvertHelper.ParseInt);

        /// <summary>
        /// Gets the string value of the SPS configuration element with the specified key.
        /// </summary>
        public string GetString(string key, string defaultValue = null) => GetValue(key, defaultValue, ConvertHelper.ParseString);

        /// <summary>
        /// Once initialized, reads straight from the cache. Otherwise it waits first and then reads
        /// whatever is present.
        /// </summary>
        private T GetValue<T>(string key, T defaultValue, Func<string, T, T> parser)
        {
            if (IsInitialized)
            {
                return _configurations.TryGetValue(key, out var configuration)
                    ? parser(configuration.Value, defaultValue)
                    : defaultValue;
            }

            var timer = Stopwatch.StartNew();
            // Polls every 50 ms for at most 20000 ms, blocking the caller. A call made before any
            // successful Reload waits about 20 seconds and then gets the default.
            while (!IsInitialized && timer.ElapsedMilliseconds < _initializationTimeout)
            {
                Thread.Sleep(50);
            }

            // Reads the dictionary even if initialization never finished. During a slow Reload it
            // can return a value from a partly filled cache, or the default.
            return _configurations.TryGetValue(key, out var item) ? parser(item.Value, defaultValue) : defaultValue;
        }
        /// <summary>
        /// Gets all of the SPS configuration elements.
        /// </summary>
        [CLSCompliant(false)]
        public IEnumerable<SPSConfigurationItem> GetAll() => _configurations.Values;

        /// <summary>
        /// Deletes the SPS configuration element with the specified key.
        /// </summary>
        public bool Remove(string key)
        {
            // A blank key or an uninitialized reader returns false without touching the database.
            if (string.IsNullOrWhiteSpace(key) || !IsInitialized)
                return false;

            // Same lock as SetString and Reload, so a delete cannot interleave with a reload's
            // Clear.
            lock (_writeLock)
            {
                try
                {
                    // The filter binds the key as the @Key parameter.
                    var deleteQuery = new DeleteQueryCommand(
                        SPSDataEngineSchemaReader.ClassGetIDFromName(ClassName),
                        "[Key]=@Key");
                    deleteQuery.AsqlParameters.Add("@Key", key);
                    deleteQuery.Execute();
                    // The result reflects the cache. A key deleted from the table but not cached
                    // returns false.
                    return _configurations.TryRemove(key, out _);
                }
                catch (Exception ex)
                {
                    _log?.Error($"Unable to remove SPS configuration key `{key}` due to: {ex.Message}");
                    // If the delete throws, the cache keeps the key and false is returned.
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a string value SPS configuration element with the specified key or updates if exists.
        /// </summary>
        public void SetString(string key, string value)
        {
            // A blank key or an uninitialized reader makes this a silent no-op.
            if (string.IsNullOrWhiteSpace(key) || !IsInitialized)
                return;

            lock (_writeLock)
            {
                try
                {
                    using (var cmd = DirectDbCommand.ConnectionCreator().CreateCommand())
                    {
                        // Allows 180 seconds for the statement.
                        cmd.CommandTimeout = (int)TimeSpan.FromMinutes(3).TotalSeconds;
                        cmd.CommandType = CommandType.Text;
                        // A single MERGE updates the row when the key exists and inserts it
                        // otherwise. An insert also fills the type column with a fixed value.
                        cmd.CommandText = "\r\n" +
                            "                    MERGE dbo.PDRDwpConfigurationClass AS TARGET\r\n" +
                            "                    USING (SELECT @Key [key], @Value value) AS SOURCE\r\n" +
                            "                    ON (TARGET.[key] = SOURCE.[key])\r\n" +
                            "                    WHEN MATCHED\r\n" +
                            "                    THEN UPDATE SET TARGET.Value = Source.Value\r\n" +
                            "                    WHEN NOT MATCHED BY TARGET\r\n" +
                            "                    THEN INSERT ([key], value, [UsedInTypeSPSGlobalConfigurationType]) VALUES (SOURCE.[key], SOURCE.value, 'CC0EA0CD-A84A-487C-AE1D-A68EF33E7DE1');\r\n" +
                            "                ";
                        var paramKey = cmd.CreateParameter();
                        paramKey.ParameterName = "@Key";
                        paramKey.DbType = DbType.String;
                        paramKey.Value = key;
                        cmd.Parameters.Add(paramKey);

                        var paramValue = cmd.CreateParameter();
                        paramValue.ParameterName = "@Value";
                        paramValue.DbType = DbType.String;
                        paramValue.IsNullable = true;
                        // A null value is sent as DBNull, so the table stores NULL. The cache
                        // stores null, but a later Reload turns that NULL into an empty string.
                        paramValue.Value = value ?? (object)DBNull.Value;
                        cmd.Parameters.Add(paramValue);

                        DirectDbCommand.ExecuteNonQuery(cmd);
                    }

                    // The cache changes only after the command succeeds. Timestamp 0 is used
                    // because the new TimeStamp is not read back; both branches store the same
                    // item.
                    _configurations.AddOrUpdate(key, new SPSConfigurationItem(key, value, 0), (_, __) => new SPSConfigurationItem(key, value, 0));
                }
                catch (Exception ex)
                {
                    // Failures are logged only; the caller is not told.
                    _log?.Error($"Unable to update SPS configuration key `{key}` due to: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole cache under the write lock.
        /// </summary>
        public void Reload()
        {
            lock (_writeLock)
            {
                // Cleared first, so concurrent GetValue callers poll until the reload ends or they
                // time out.
                _isInitialized = false;
                try
                {
                    var frl = new FragmentRequestList
                    {
                        new FragmentRequestBase(ClassName, ColumnSelectOption.All, null)
                    };
                    // Loads before Clear, so a load failure leaves the previous entries in place,
                    // although the flag stays false.
                    frl.Load();
                    _configurations.Clear();
                    // Rows are added on parallel threads; if two rows share a key, whichever
                    // TryAdd runs first wins.
                    var result = Parallel.ForEach(frl.ListDataSet.Tables[ClassName].Select(), item =>
                    {
                        var key = item["Key"].ToString();
                        // A NULL column reads as DBNull, whose text is empty, so the value becomes
                        // "" rather than null.
                        var value = item["Value"]?.ToString();
                        // Reverses the stored bytes for BitConverter on a little-endian host. For
                        // example 00 00 00 00 00 00 01 02 becomes 258. A NULL TimeStamp yields an
                        // empty array, which makes ToInt64 throw and ends the reload in the catch.
                        var timestamp = BitConverter.ToInt64((item["TimeStamp"] as byte[] ?? Array.Empty<byte>()).AsEnumerable().Reverse().ToArray(), 0);
                        _configurations.TryAdd(key, new SPSConfigurationItem(key, value, timestamp));
                    });
                    // Runs after the table rows, and uses TryAdd, so a key already loaded from the
                    // table keeps its table value.
                    LoadExtraConfigurations();

                    // IsCompleted is true when the loop ran to the end; an exception inside it
                    // skips this check entirely.
                    if (result.IsCompleted)
                    {
                        _isInitialized = true;
                    }
                }
                catch (Exception ex)
                {
                    // After a failure the flag stays false, so every getter waits its full
                    // timeout.
                    _log?.Error($"Unable to initialize SPS configuration engine due to: {ex.Message}");
                }
            }
        }
        #endregion

        #region Fields

        private static readonly ILog _log = LogFactory.GetLog(typeof(SPSConfigurationReader));

        /// <summary>
        /// Readers use this without the lock and rely on the dictionary's own thread safety.
        /// </summary>
        private readonly ConcurrentDictionary<string, SPSConfigurationItem> _configurations = new ConcurrentDictionary<string, SPSConfigurationItem>();
        private readonly object _writeLock = new object();
        /// <summary>
        /// Milliseconds.
        /// </summary>
        private readonly int _initializationTimeout = 20_000;
        /// <summary>
        /// Volatile so that threads polling in GetValue see the flag set by Reload.
        /// </summary>
        private volatile bool _isInitialized = false;
        #endregion

        /// <summary>
        /// Adds values stored as columns of other tables under fixed keys. Errors here are logged
        /// and do not change IsInitialized.
        /// </summary>
        private void LoadExtraConfigurations()
        {
            try
            {
                using (var cmd = DirectDbCommand.ConnectionCreator().CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Each SELECT returns Key, Value and TimeStamp. Numbers are cast to NVARCHAR
                    // so the parsers receive text. A table with several rows yields the same key
                    // more than once, and only the first one read is kept.
                    cmd.CommandText =
                        "SELECT 'talnerex.SPS.BizLayer.Mail-preserveEmbeddedImages' AS [Key], CAST(PreserveEmbeddedImages as NVARCHAR) AS [Value], [TimeStamp] FROM SPSAlertingConfiguration UNION ALL " +
                        "SELECT 'talnerex.SPS.BizLayer.Export-MaxRowSize' AS [Key], CAST(ExportMaxRowSize as NVARCHAR) AS [Value], [TimeStamp] FROM SPSGlobalConfigurationClassBase UNION ALL " +
                        "SELECT 'Valnonex.ServiceLayer-extraOrigins' AS [Key], ExtraOrigins AS [Value], [TimeStamp] FROM SPSGlobalConfigurationClassBase UNION ALL " +
                        "SELECT 'talnerex.ServiceManager-importedTicketMaxDescriptionSize' AS [Key], CAST(ImportedTicketMaxDescriptionSize as NVARCHAR) AS [Value], [TimeStamp] FROM SPSGlobalConfigurationClassServiceDesk UNION ALL " +
                        "SELECT 'talnerex.ServiceManager-emailRobotReceiveTimeout' AS [Key], CAST(EmailRobotReceiveTimeout as NVARCHAR) AS [Value], [TimeStamp] FROM SPSGlobalConfigurationClassServiceDesk";

                    DirectDbCommand.ExecuteReader(cmd, reader =>
                    {
                        while (reader.Read())
                        {
                            var key = reader["Key"].ToString();
                            var value = reader["Value"]?.ToString();
                            var timestamp = BitConverter.ToInt64((reader["TimeStamp"] as byte[] ?? Array.Empty<byte>()).AsEnumerable().Reverse().ToArray(), 0);
                            // TryAdd never overwrites, so earlier entries for the same key win.
                            _configurations.TryAdd(key, new SPSConfigurationItem(key, value, timestamp));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"Unable to load extra configurations due to: {ex.Message}");
            }
        }
    }
    /// <summary>
    /// The Class <see cref="SPSDataBase"/>
    /// it is the base class for SPS Data class, its wrap Dataset
    /// </summary>
    [Serializable]
    public abstract class SPSDataBase : ISerializable, ISPSSerializable, IXmlSerializable
    {
        #region Fields

        private DataSet _baseDataSet;       // the base DataSet
        private SerializationManager _serializationManager;
        /// <summary>
        /// Defaults to UTC; only the 'x' deserialization path overwrites it.
        /// </summary>
        private TimeZoneInfo _serializationTimeZoneInfo = TimeZoneInfo.Utc;
        /// <summary>
        /// holds the SPS Data Class serialization position, it is relevant for a single serialization section.
        /// </summary>
        internal int SerializationPosition;

        /// <summary>
        /// Gets or sets the SPS Data Class Serialization Time Zone info.
        /// </summary>
        public TimeZoneInfo SerializationTimeZoneInfo
        {
            get => _serializationTimeZoneInfo;
            set => _serializationTimeZoneInfo = value;
        }

        #endregion

        #region Constructor

        #region DataXDetail Cosrtuctors
        /// <summary>
        /// setup a new SPS Data with base empty dataset
        /// </summary>
        internal SPSDataBase()
        {
            _baseDataSet = new DataSet();
        }

        /// <summary>
        /// setup a new SPS Data from a given serialized dataset string
        /// </summary>
        internal SPSDataBase(string value) : this()
        {
            // Serialization section begins, so we point the serialization pointer to the next position
            SerializationPosition = 1;

            // deserializing Dataset
            DataSetSurrogate dataSetSur = new DataSetSurrogate(value, ref SerializationPosition);
            // Starting at position 1, the surrogate skips the first character and advances
            // SerializationPosition by ref as it parses.
            _baseDataSet = dataSetSur.ConvertToDataSet();
        }

        /// <summary>
        /// get the serialized object and reconstract it (base).
        /// </summary>
        protected SPSDataBase(SerializationInfo Info, StreamingContext Context)
        {
            // Serialization section begins, so we point the serialization pointer to the next position
            SerializationPosition = 1;
            // The first character of this marker selects the format.
            string value = (string)Info.GetValue("baseDataSet", typeof(string));
            // Any other first character leaves _baseDataSet null, because this constructor does
            // not chain to the parameterless one. An empty string throws IndexOutOfRangeException.
            switch (value[0])
            {
                case 's':
                    {
                        // deserializing Dataset
                        DataSetSurrogate dataSetSur = new DataSetSurrogate(value, ref SerializationPosition);
                        // The time zone is not restored here, so it stays UTC.
                        _baseDataSet = dataSetSur.ConvertToDataSet();
                        break;
                    }
                case 'x':
                    {
                        // Reads back the two values that GetObjectData writes.
                        _baseDataSet = (DataSet)Info.GetValue("baseDataSetX", typeof(DataSet));
                        _serializationTimeZoneInfo = (TimeZoneInfo)Info.GetValue("TimeZoneInfo", typeof(TimeZoneInfo));
                        break;
                    }
            }


        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Serialize the SPSDataBase object into a string. (Called by non-derived (known) objects)
        /// </summary>
        internal virtual string SerializeToString(SPSTypes spsTypes)
        {
            // Writes the numeric SPSTypes value first, then the surrogate appends the DataSet
            // content.
            DataSetSurrogate dataSetSur = new DataSetSurrogate(this.BaseDataSet);
            // Initial capacity only; the builder grows as needed.
            StringBuilder serializedDataSet = new StringBuilder(30000);
            serializedDataSet.AppendFormat("{0}", (int)spsTypes);
            dataSetSur.SerializeToString(serializedDataSet);
            return serializedDataSet.ToString();
        }

        #endregion

        #region Serialization

        #region ISerialzable imp
        /// <summary> put the BaseDataSet in the serialization Info (Serilazation to send objects with remoting)</summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Changes the format on the held DataSet itself, and the change persists after the
            // call.
            _baseDataSet.RemotingFormat = SerializationFormat.Binary; // improve performance
            // Always writes "x", so deserialization through this class takes the 'x' branch.
            info.AddValue("baseDataSet", "x");
            info.AddValue("baseDataSetX", _baseDataSet);  // force using own serialization
            info.AddValue("TimeZoneInfo", _serializationTimeZoneInfo);
        }
        #endregion

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Gets or sets a custom XmlDocument filter that can be used within the GetSchema, ReadXml and WriteXml 
        /// Methods for serialization optimizations and data filtering.
        /// </summary>
        public XmlDocument SerializationFilter { get; set; }

        /// <summary>Generates an XML Schema which describes the serialized data.</summary>
        /// <returns>The generated XML Schema.</returns>
        public XmlSchema GetSchema()
        {
            // Created lazily and reused by GetSchema and ReadXml.
            if (_serializationManager == null)
                _serializationManager = new SerializationManager(this);
            return _serializationManager.GetSchema();
        }


        /// <summary>Deserializes an instance from its XML representation.</summary>
        /// <param name="reader">
        /// The source <see cref="XmlReader"/> containing the serialized instance.
        /// </param>
        // ReSharper disable PossibleNullReferenceException
        public void ReadXml(XmlReader reader)
        {
            if (_serializationManager == null)
                _serializationManager = new SerializationManager(this);
            _serializationManager.Deserialize(reader);
        }
        // ReSharper restore PossibleNullReferenceException

        /// <summary>
        /// This method is called by ReadWriteContractAccess class
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // WriteXml always builds a fresh manager, replacing any manager left from earlier
            // calls.
            _serializationManager = new SerializationManager(this);
            _serializationManager.Serialize(writer);
        }

        #endregion

        #region Properties

        internal DataSet BaseDataSet
        {
            get { return _baseDataSet; }
            set { _baseDataSet = value; }
        }

        public bool IsArchivedData
        {
            get
            {
                // Compares the property's text with the enum member's name; returns false when the
                // property is absent.
                if (_baseDataSet.ExtendedProperties.ContainsKey("DataSetArchiveContext"))
                {
                    return _baseDataSet.ExtendedProperties["DataSetArchiveContext"].ToString() == ArchiveContext.Archive.ToString();
                }
                return false;
            }
        }

        internal string GetExtendedPropertyAsString(string propertyName)
        {
            // Returns null when the property is missing; otherwise returns its ToString text.
            if (_baseDataSet.ExtendedProperties.ContainsKey(propertyName))
            {
                return _baseDataSet.ExtendedProperties[propertyName].ToString();
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Security Re-Read event arguments class.
    /// </summary>
    public class SPSSecurityReReadEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so only this assembly can create these arguments.
        /// </summary>
        internal SPSSecurityReReadEventArgs(Guid userID)
        {
            this.UserID = userID;
        }

        /// <summary>
        /// The Logon User ID.
        /// </summary>
        public Guid UserID { get; }
    }
}
