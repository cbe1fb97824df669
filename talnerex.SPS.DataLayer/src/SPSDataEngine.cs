/*
 * Hosts the process-wide data layer engine, which loads the database schema, keeps it current and
 * hands out schema managers to the rest of the data layer. Callers first run an Initialize variant
 * (or InitializeWithFileCache or BuildSchemaFromXML), which sets up the connection fabric, records
 * the connection string and builds the base SchemaManager through ReInitialize and
 * StartBaseSchema. Every schema manager is stored in _loadedSchemas under its schema context;
 * extra read-only contexts can be loaded or unloaded later. A single ReaderWriterLock guards this
 * state: rebuilds take it for writing and lookups take it for reading. A 10-second timer polls the
 * database's CustomVersionDate and rebuilds the schema when that date changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Xml;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using Valnonex.Common;
using Valnonex.Common.Configuration;
using Valnonex.DataLayer.Common;
using Valnonex.Hosting.Contracts;

namespace talnerex.SPS.DataLayer
{
	#region

	/// <summary>
	/// SPSDataEngine - Driving force within the talnerex.SPS.DataLayer
	/// </summary>
	public class SPSDataEngine
	{
		#region Singleton

		/// <summary>
		/// Shared by all static and instance members, including ReadTimeOut, which runs before any
		/// instance state is used.
		/// </summary>
		private static readonly ILog _log = LogFactory.GetLog(typeof(SPSDataEngine));

		/// <summary>
		/// Marked volatile so the unlocked first check in Instance never sees a partly constructed
		/// engine.
		/// </summary>
		private static volatile SPSDataEngine _instance;

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static SPSDataEngine Instance()
		{
			// Double-checked locking: the outer test skips the lock once the engine exists, and
			// the inner test stops two threads that both passed the outer test from each creating
			// an engine.
			if (_instance == null)
			{
				lock (typeof(SPSDataEngine))
				{
					if (_instance == null)
					{
						_instance = new SPSDataEngine();
					}
				}
			}
			return _instance;
		}

		#endregion Singleton

		#region Data

		//The BaseSchemaManager is used to handle everything having to do with the base schema including his loading from the db
		private SchemaManager _baseSchemaManager;
		/// <summary>
		/// Holds the default connector and any extra named connector creators that
		/// LoadSchemaContext registers; UnInitialize clears it.
		/// </summary>
		private readonly ConnectionManager _connectionManager;
		/// <summary>
		/// True only once a schema has been fully built; it is reset at the start of every rebuild
		/// and after any failed one.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// Set once a connection string has been supplied and cleared by UnInitialize; it allows
		/// ReInitialize and the lazy rebuilds in the accessors to run even while _isInitialized is
		/// false.
		/// </summary>
		private bool _hasCredentials;
		/// <summary>
		/// Holds seconds, as the CommandTimeOut setter's log messages state; values of zero or
		/// below are replaced by _defaultTimeout.
		/// </summary>
		private int _commandTimeOut;
		/// <summary>
		/// The constructor starts this at 3600; StartBaseSchema and InitializeWithFileCache later
		/// overwrite it with the configured value, or with _defaultInstallationTimeout if none is
		/// set.
		/// </summary>
		private int _installationCommandTimeout;
		private bool _developerMode;
		/// <summary>
		/// Fallback command timeout in seconds, used when the configured value is missing,
		/// unparsable or not positive.
		/// </summary>
		private static readonly int _defaultTimeout = 2000;
		/// <summary>
		/// Fallback installation timeout in seconds, used under the same rules as _defaultTimeout.
		/// </summary>
		private static readonly int _defaultInstallationTimeout = 20000;
		/// <summary>
		/// Maps a schema context name to its schema manager; it holds the base schema plus each
		/// context added by LoadSchemaContext. It is only changed while the schema writer lock is
		/// held, except in InitializeWithFileCache and BuildSchemaFromSchemaDataSet.
		/// </summary>
		private readonly Dictionary<string, SchemaManager> _loadedSchemas = new Dictionary<string, SchemaManager>();
		/// <summary>
		/// Drives OnSynchroniseTimerElapsed; each rebuild disables it while the schema is replaced
		/// and enables it again afterwards.
		/// </summary>
		private readonly System.Timers.Timer _synchroniseTimer;
		/// <summary>
		/// Keeps the history database name and version state; HistoryDatabaseName reads through to
		/// it.
		/// </summary>
		private readonly HistoryInstaller _historyInstaller;
		private string _connectionString;
		/// <summary>
		/// Chosen by the Initialize call and later read by ConfigureSchemaManager and
		/// StartBaseSchema whenever the schema is rebuilt, so every later rebuild uses the same
		/// load options.
		/// </summary>
		private InitializationModes _initializationMode;
		private SqlCompatibilityLevel _sqlCompatibilityLevel;

		/// <summary>
		/// Readers are lookups such as BaseSchemaManager and GetSchemaManagerForContext; writers
		/// are every path that replaces or changes the loaded schemas.
		/// </summary>
		private readonly ReaderWriterLock _schemaLock;
		private bool _allowInternalSchemaUpdates;
		/// <summary>
		/// 
		/// </summary>
		public string DefaultCurrencyCode {
			// Loads the currency lazily on the first read; if loading fails it leaves the field
			// null, so the next read tries again and this read falls back to "EUR".
			internal get {
				if (_currencyCode == null)
					LoadDefaultCurrency();
				return _currencyCode ?? "EUR";
			}
			set {
				// Only the length is checked: any non-empty string of exactly three characters is
				// accepted, e.g. "USD", while "US" or "USDX" throws.
				if (string.IsNullOrEmpty(value) || value.Length != 3) {
					throw new SPSDataEngineException(typeof(SPSDataEngine), "IllegalCurrencyCode");
				}
				_currencyCode = value;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public event SPSSecurityReReadEventHandler SecurityReRead;

		/// <summary>
		/// When set, GetCultureUsedToStore maps a specific culture to its neutral parent before it
		/// is stored.
		/// </summary>
		private bool _useAlwaysNeutralCultures;
		private string _currencyCode;
		/// <summary>
		/// Class and type ids that a minimal initialization preloads; they are set by PreloadItems
		/// or filled by the process preloader, and UnInitialize clears them.
		/// </summary>
		private Guid[] _preloadClassIds;
		private Guid[] _preloadTypeIds;
		/// <summary>
		/// Culture ids the schema manager should load; null means none, which
		/// ConfigureSchemaManager turns into an empty array.
		/// </summary>
		private int[] _cultureIds;
		/// <summary>
		/// Optional source of preload ids, set by PreloadProcessItems; StartBaseSchema asks it for
		/// ids before a minimal build.
		/// </summary>
		private ProcessSchemaPreLoader _preLoaderProcessItem;

		#endregion

		#region custom events 

		/// <summary>
		/// 
		/// </summary>
		/// <param name="eventArgs"></param>
		internal void OnSecurityReRead(SPSSecurityReReadEventArgs eventArgs)
		{
			// Copies the handler into a local before invoking it, so a subscriber removed on
			// another thread cannot cause a null call.
			SecurityReRead?.Invoke(this, eventArgs);
		}

		#endregion

		#region Construktor

		/// <summary>
		/// Private so that Instance is the only way to get an engine. The timer is created disabled
		/// and first enabled by a successful initialization or rebuild.
		/// </summary>
		private SPSDataEngine()
		{
			_isInitialized = false;
			_hasCredentials = false;
			_commandTimeOut = _defaultTimeout;
			// This value lasts only until the first StartBaseSchema or InitializeWithFileCache,
			// which read the configured installation timeout.
			_installationCommandTimeout = 3600;
			_allowInternalSchemaUpdates = false;
			_schemaLock = new ReaderWriterLock();
			_synchroniseTimer = new System.Timers.Timer();
			_connectionManager = new ConnectionManager();
			_historyInstaller = new HistoryInstaller(_connectionManager);

			_synchroniseTimer.Elapsed += OnSynchroniseTimerElapsed;
			_synchroniseTimer.Interval = 10000;
			_synchroniseTimer.Enabled = false;

			// The engine's own invariant culture is neutral English rather than
			// CultureInfo.InvariantCulture; GetCultureUsedToStore treats both LCIDs as invariant
			// and maps them to this one.
			InvariantCulture = new CultureInfo("en");
			_useAlwaysNeutralCultures = false;
		}

		#endregion

		#region Schema Writer Locking
		/// <summary>
		/// 
		/// </summary>
		public SchemaWriterLock GetSchemaWriterLock()
		{
			// Each call returns a new lock object on the shared _schemaLock, so callers can hold
			// schema writes off for the lifetime of the returned object.
			return new SchemaWriterLock(_schemaLock);
		}

		#endregion

		#region Initialization

		/// <summary>
		/// 
		/// </summary>
		public void ReInitialize()
		{
			ReInitialize(null);
		}

		/// <summary>
		/// 
		/// </summary>
		public void ReInitializeUseTransactionScope()
		{
			// Runs the rebuild inside an ambient transaction scope and passes the current
			// transaction into the schema load, so history checks share that transaction.
			using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
			{
				ReInitialize(SPSTransaction.Current);
				spsTransactionScope.Complete();
			}
		}

		/// <summary>
		/// Rebuilds the base schema from the database. It only works after credentials have been
		/// stored by an Initialize or file-cache call, and otherwise it throws. The timer is
		/// stopped first so a poll cannot run against a half-built schema. Because ReaderWriterLock
		/// lets a thread that already holds the writer lock take it again, Initialize and
		/// UpdateInternalSchema can call this while they hold the lock.
		/// </summary>
		private void ReInitialize(SPSTransaction outerTransaction)
		{
			if (_hasCredentials)
			{
				_synchroniseTimer.Enabled = false;

				using (new SchemaWriterLock(_schemaLock))
				{
					try
					{
						try
						{
							// Cleared before rebuilding so that any failure leaves the engine
							// marked as not initialized.
							_isInitialized = false;
							_connectionManager.InitDefaultSqlConnector(_connectionString);
							// Stores the server compatibility level that SqlCompatibilityLevel
							// exposes; the value is refreshed on every rebuild.
							_sqlCompatibilityLevel = _connectionManager.GetDefaultConnector().CheckServerVersion();
							StartBaseSchema(outerTransaction);
						}
						catch (talnerex.SPS.History.Installer.HistoryUpdateException hueException)
						{
							// History update failures get their own message key so callers can
							// tell them apart from general initialization errors; both paths drop
							// the half-built base manager.
							_isInitialized = false;
							_baseSchemaManager = null;
							throw new SPSDataEngineException(typeof(SPSDataEngine), hueException, "InitializationErrorHistorySchemaUpdate", new object[] { });
						}
						catch (Exception ex)
						{
							_isInitialized = false;
							_baseSchemaManager = null;
							throw new SPSDataEngineException(typeof(SPSDataEngine), ex, "InitializationError", new object[] { });
						}
					}
					finally
					{
						// Runs on success and on failure, so polling resumes even when the rebuild
						// throws.
						_synchroniseTimer.Enabled = true;
					}
				}
			}
			else
			{
				throw new SPSDataEngineException(typeof(SPSDataEngine), "ReInitializeWithoutInitialized");
			}
		}

		#region Security
		/// <summary>
		/// 
		/// </summary>
		public void DropSecurityCache()
		{
			// Returns silently rather than throwing when nothing is loaded.
			if (!IsInitialized)
				return;
			DropSecurityCache(null);
		}

		/// <summary>
		/// 
		/// </summary>
		public void DropSecurityCacheUseTransactionScope()
		{
			if (!IsInitialized)
				return;
			using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
			{
				DropSecurityCache(SPSTransaction.Current);
				spsTransactionScope.Complete();
			}
		}

		/// <summary>
		/// The initialization check runs twice: once before the timer is stopped, and again after
		/// the writer lock is taken, because another thread may have uninitialized the engine while
		/// this one waited for the lock.
		/// </summary>
		private void DropSecurityCache(SPSTransaction outerTransaction)
		{
			if (!IsInitialized)
				return;

			_synchroniseTimer.Enabled = false;
			using (new SchemaWriterLock(_schemaLock))
			{
				try
				{
					if (!IsInitialized)  //because this could happen over multiple threads
						return;
					_baseSchemaManager.ResetSecurity(outerTransaction);
				}
				finally
				{
					_synchroniseTimer.Enabled = true;
				}
			}
		}
		#endregion

		#region Hide Mode

		/// <summary>
		/// Switches the schema into hide mode.
		/// </summary>
		public void SetHideMode()
		{
			// Sets HideMode = 1 on the schema version row. The update is wrapped in exec so that
			// the statement naming HideMode is only compiled when the existence check finds that
			// column. CustomVersionDate is also set to the current UTC time, which makes every
			// engine's synchronise poll see a changed date and rebuild its schema.
			ExternalDataProvider.RunWithinConnection(connection =>
			{
				IQueryCommand sqlCommand = new CommandFabric().GetCommand(connection);
				sqlCommand.ExecuteNonQuery("if (exists(select * from sys.tables t inner join sys.schemas s on t.schema_id = s.schema_id inner join sys.columns c on c.object_id=t.object_id where t.name='SchemaVersion' and s.name='dbo' and c.name='HideMode'))\r\n\texec('Update dbo.SchemaVersion SET HideMode = 1, CustomVersionDate=GetUtcDate()')\r\n");
			}, _connectionString, null, true);
		}

		/// <summary>
		/// Switches the schema out of hide mode.
		/// </summary>
		public void RemoveHideMode()
		{
			// Uses the engine's stored connection string; the overload below accepts any database.
			RemoveHideMode(_connectionString);
		}

		/// <summary>
		/// Switches the schema of the given database out of hide mode.
		/// </summary>
		/// <param name="connectionString"></param>
		public void RemoveHideMode(string connectionString)
		{
			ExternalDataProvider.RunWithinConnection(connection =>
			{
				IQueryCommand sqlCommand = new CommandFabric().GetCommand(connection);
				// The same column guard and CustomVersionDate bump as SetHideMode, but it sets
				// HideMode back to 0.
				sqlCommand.ExecuteNonQuery("if (exists(select * from sys.tables t inner join sys.schemas s on t.schema_id = s.schema_id inner join sys.columns c on c.object_id=t.object_id where t.name='SchemaVersion' and s.name='dbo' and c.name='HideMode'))\r\n\texec('Update dbo.SchemaVersion SET HideMode = 0, CustomVersionDate=GetUtcDate()')\r\n");
			}, connectionString, null, true);
		}

		/// <summary>
		/// Unhides all schema objects and leaves hide mode.
		/// </summary>
		public void ResetHideMode()
		{
			// Uses the engine's stored connection string.
			ResetHideMode(_connectionString);
		}

		/// <summary>
		/// Unhides all schema objects of the given database and leaves hide mode.
		/// </summary>
		/// <param name="connectionString"></param>
		public void ResetHideMode(string connectionString)
		{
			ExternalDataProvider.RunWithinConnection(connection =>
			{
				IQueryCommand sqlCommand = new CommandFabric().GetCommand(connection);
				// Runs only when the HideMode column exists. It clears the Hidden flag on the
				// class, attribute, relation and type tables, deletes the PrePhaseSchemaHidden
				// meta-info row, then leaves hide mode and bumps CustomVersionDate so pollers
				// rebuild.
				sqlCommand.ExecuteNonQuery("if (exists(select * from sys.tables t inner join sys.schemas s on t.schema_id = s.schema_id inner join sys.columns c on c.object_id=t.object_id where t.name='SchemaVersion' and s.name='dbo' and c.name='HideMode'))\r\nBEGIN\r\n\texec('Update dbo.SchemaObjectClass SET Hidden = 0')\r\n\texec('Update dbo.SchemaObjectAttribute SET Hidden = 0')\r\n\texec('Update dbo.SchemaObjectRelation SET Hidden = 0')\r\n\texec('Update dbo.SchemaObjectType SET Hidden = 0')\r\n\texec('Delete FROM dbo.[Schema-MetaInfo] Where Name=''PrePhaseSchemaHidden''')\r\n\texec('Update dbo.SchemaVersion SET HideMode = 0, CustomVersionDate=GetUtcDate()')\r\nEND\r\n");
			}, connectionString, null, true);
		}

		#endregion


		/// <summary>
		/// Builds a new base schema manager and makes it current. Callers hold the schema writer
		/// lock: ReInitialize takes it, and the timer handler upgrades to it. Timeouts and
		/// developer mode are read again each time, so configuration changes take effect on the
		/// next rebuild.
		/// </summary>
		private void StartBaseSchema(SPSTransaction outerTransaction)
		{
			CommandTimeOut = GetCommandTimeOut();
			InstallationCommandTimeOut = GetInstallationTimeOut();
			_developerMode = GetDeveloperMode();


			//Create Base Schema
			SchemaManager newSchemaManager = new SchemaManager("DefaultConnector", M42ConnectionFabric);
			ConfigureSchemaManager(newSchemaManager);

			// The field is assigned before the build runs, so a failed build leaves a partial
			// manager here; ReInitialize's catch blocks set it back to null.
			_baseSchemaManager = newSchemaManager;

			if (_initializationMode == InitializationModes.MinimalInitialization ||
				_initializationMode == InitializationModes.MinimalInitializationNoStaging)
			{
				// The preloader can replace the preload id arrays through the ref parameters
				// before the minimal build uses them.
				_preLoaderProcessItem?.GetPreloadSchemaIds(ref _preloadClassIds, ref _preloadTypeIds);
				_baseSchemaManager.BuildMinimalSchema(_preloadClassIds, _preloadTypeIds);
			}
			else
			{
				// Every mode other than the two minimal ones does a full schema build.
				_baseSchemaManager.BuildSchema(outerTransaction);
			}

			// Registers the manager under its own schema context, replacing any earlier manager
			// with the same key.
			AddToSchemas(_baseSchemaManager);

			// A history database is registered and version-checked only when the loaded schema
			// names one.
			string historyDBName = _baseSchemaManager.GetHistoryDatabaseName;
			if (historyDBName != null)
			{
				_historyInstaller.AddHistoryDatabase(historyDBName);
				_historyInstaller.CheckHistoryVersion(outerTransaction, _baseSchemaManager);
			}
			_isInitialized = true;
		}

		/// <summary>
		/// Maps _initializationMode onto the manager's load flags. For example,
		/// FullInitializationNoStagingNoLocalization gives LoadObsolete false, LoadStaging false
		/// and SkipLocalization true, while FullInitialization gives LoadObsolete true, LoadStaging
		/// true and SkipLocalization false.
		/// </summary>
		private void ConfigureSchemaManager(SchemaManager baseSchemaManager)
		{
			baseSchemaManager.LoadObsolete = _initializationMode == InitializationModes.FullInitialization ||
													_initializationMode == InitializationModes.FullInitializationNoHistory;
			baseSchemaManager.LoadStaging = _initializationMode != InitializationModes.FullInitializationNoStaging
				                  && _initializationMode != InitializationModes.FullInitializationNoStagingNoLocalization;
			baseSchemaManager.SkipLocalization = _initializationMode == InitializationModes.FullInitializationNoLocalization
				                           || _initializationMode == InitializationModes.FullInitializationNoStagingNoLocalization;
			baseSchemaManager.LoadCultureIds = _cultureIds ?? new int[0];
		}

		/// <summary>
		/// Uses the indexer rather than Add, so loading a context name that is already present
		/// replaces its manager instead of throwing.
		/// </summary>
		private void AddToSchemas(SchemaManager schemaManager)
		{
			_loadedSchemas[schemaManager.SchemaContext] = schemaManager;
		}

		/// <summary>
		/// For testing purposes only!!! 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void InitializeWithoutHistoryInstaller(string connectionString, string connectorType)
		{
			// Runs a full initialization in the no-history mode.
			Initialize(connectionString, connectorType, InitializationModes.FullInitializationNoHistory);
		}

		/// <summary>
		/// For testing purposes only!!! 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void InitializeWithUpdateWithoutHistory(string connectionString, string connectorType)
		{
			// Runs a full initialization in the update-without-history mode.
			Initialize(connectionString, connectorType, InitializationModes.FullInitializationWithUpdateNoHistory);
		}

		/// <summary>
		/// For testing purposes only!!! 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void InitializeWithUpdate(string connectionString, string connectorType)
		{
			// Runs a full initialization that also applies internal schema updates.
			Initialize(connectionString, connectorType, InitializationModes.FullInitializationWithUpdate);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void Initialize(string connectionString, string connectorType)
		{
			// Uses FullInitialization, the only mode in which the internal schema version is
			// checked before loading.
			Initialize(connectionString, connectorType, InitializationModes.FullInitialization);
		}
        
		/// <summary>
		/// For testing purposes only!!! 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void InitializeWithoutUpdate(string connectionString, string connectorType)
		{
			// Unlike the other overloads, this one tears down an existing initialization first;
			// otherwise Initialize would return early.
			if (_isInitialized)
				UnInitialize();
			Initialize(connectionString, connectorType, InitializationModes.FullInitializationNoVersionCheck);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void MinimalInitialize(string connectionString, string connectorType)
		{
			// Builds only the minimal schema, using any preload ids set beforehand.
			Initialize(connectionString, connectorType, InitializationModes.MinimalInitialization);
		}

		/// <summary>
		///  It preloads these classes and types while initializing base database schema context.
		/// </summary>
		/// <param name="classIds">The class IDs to be preloaded.</param>
		/// <param name="typeIds">The type IDs to be preloaded.</param>
		public void PreloadItems(Guid[] classIds = null, Guid[] typeIds = null)
		{
			// Must be called before a minimal initialization to take effect; null arrays are
			// passed on to BuildMinimalSchema as they are.
			_preloadClassIds = classIds;
			_preloadTypeIds = typeIds;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="processId"></param>
		public void PreloadProcessItems(Guid? processId)
		{
			// Replaces any earlier preloader; StartBaseSchema queries it only in the minimal
			// modes.
			_preLoaderProcessItem = new ProcessSchemaPreLoader(processId, this);
		}

		/// <summary>
		/// 
		/// </summary>
		public void SaveLoadedProcessItems()
		{
			// Does nothing when no preloader is set; it needs a loaded base schema, because it
			// reads its classes and types.
			_preLoaderProcessItem?.SaveLoadedItems(_baseSchemaManager.ObjectClasses, _baseSchemaManager.ObjectTypes);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		/// <param name="mode"></param>
		public void Initialize(string connectionString, string connectorType, InitializationModes mode)
		{
			// Does nothing if the engine is already initialized; callers must call UnInitialize
			// first to switch modes or databases. The whole sequence holds the writer lock, so no
			// reader sees a half-initialized engine.
			using (new SchemaWriterLock(_schemaLock))
			{
				if (_isInitialized)
					return;

				_initializationMode = mode;

				_log.Debug("Initializing DataLayer");
				_synchroniseTimer.Enabled = false;
				//Create DataLayer Connection
				M42ConnectionFabric = new M42ConnectionFabric();
				// The fabric and connection string are stored, and _hasCredentials set, before
				// anything can fail; a failed initialization therefore still lets the lazy
				// accessors retry through ReInitialize.
				M42ConnectionFabric.Init(connectionString, connectorType);
				_connectionString = connectionString;
				_hasCredentials = true;
				_historyInstaller.Modes = mode;
				try
				{
					// The version check runs only in FullInitialization; it reads the
					// SchemaVersion table before the schema is loaded.
					if (mode == InitializationModes.FullInitialization)
					{
						//Check Version
						CheckInternalSchemaVersion();
					}
					//Load Schema
					ReInitialize(null);
					// Only allow updates of the database when fully initialized
					if (mode == InitializationModes.FullInitialization ||
						mode == InitializationModes.FullInitializationNoHistory ||
						mode == InitializationModes.FullInitializationWithUpdate ||
						mode == InitializationModes.FullInitializationWithUpdateNoHistory)
					{
						// Only these four full modes may change the database schema; every other
						// mode loads it as it is.
						UpdateInternalSchema();
					}
					_isInitialized = true;
				}
				catch
				{
					_isInitialized = false;
					throw;
				}

				// Reached only on success; on failure the timer keeps whatever state
				// ReInitialize's finally block left it in.
				_synchroniseTimer.Enabled = true;
			}
		}

		#endregion

		#region SchemaUpdate


		/// <summary>
		///		Performs the update of the internal base database schema
		/// </summary>
		protected void UpdateInternalSchema()
		{
			// Brings the database schema up to date. The history schema is checked first if a
			// history database is set. Base schema updates are applied in a loop, with a rebuild
			// after each pass, because each check works against the schema as currently loaded.
			// Data updates and SQL compatibility adjustments follow, then a final rebuild, then
			// the archive schema install.
			using (new SchemaWriterLock(_schemaLock))
			{
				// Ensure the archive DB schema
				if (HistoryDatabaseName != null)
				{
					_historyInstaller.CheckAndUpdateSchema(_connectionString, "History");
				}


				//Update Base Schema
				while (SchemaUpdater.CheckUpdate(this, _baseSchemaManager))
				{
					ReInitialize(null);
				}

				SchemaDataUpdater.Update(this,_baseSchemaManager);
				SchemaSqlVersionAdjuster.Update(this, _baseSchemaManager);
				// Rebuilds after the data and SQL-level updates so the loaded schema reflects
				// them.
				ReInitialize(null);

				// Also ensure the archive DB schema if no update of base schema was done, or if an actual update was done.
				_historyInstaller.InstallArchiveDbSchema(_connectionString, HistoryDatabaseName);

			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void CheckInternalSchemaVersion()
		{
				(int main, int minor) versionInfo;

				// Open a direct connection to the Core DB.
				using (DbConnection connection = M42ConnectionFabric.CreateConnection())
				{
						// Uses a direct connection from the fabric rather than the connection
						// manager, because this runs before any schema is loaded.
						connection.Open();
						IQueryCommand sqlCommand = new CommandFabric().GetCommand(connection);
						versionInfo = (0, 0);
						// If the SchemaVersion table does not exist, the batch returns main 0 and
						// minor 0 instead of failing, so an empty database reaches
						// CheckEqualVersion as version 0.0.
						var commandText = "if (exists(select * from sys.tables t inner join sys.schemas s on t.schema_id = s.schema_id\r\n" +
										 " where t.name='SchemaVersion' and s.name='dbo'))\r\n" +
										 "\tselect top 1 main, minor from SchemaVersion\r\n" +
										 "else\r\n" +
										 "\tselect cast(0 as int) main, cast(0 as int) minor";
						sqlCommand.ExecuteReader(commandText, reader =>
						{
								// Stores each row the reader returns; the query yields at most one
								// row, and versionInfo keeps (0, 0) if no row comes back.
								versionInfo = (reader.GetInt32(0), reader.GetInt32(1));
						});
						SchemaUpdater.CheckEqualVersion(versionInfo.main, versionInfo.minor);
				}
		}

		#endregion

		#region Separable Schemata

		/// <summary>
		/// Unloads the schema context with the given name and removes its connector creator.
		/// The default schema context is never unloaded.
		/// </summary>
		/// <param name="contextName"></param>
		public void UnloadSchemaContext(string contextName)
		{
			// The base context is owned by the initialization methods and cannot be removed here.
			if (contextName == "DefaultConnector")
			{
				return;
			}
			using (new SchemaWriterLock(_schemaLock))
			{
				// The connector creator is removed even if no schema was ever registered under
				// this name.
				_connectionManager.RemoveConnectorCreator(contextName);
				if (_loadedSchemas.ContainsKey(contextName))
				{
					_loadedSchemas.Remove(contextName);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="contextName"></param>
		/// <param name="connectionString"></param>
		/// <param name="databaseSchema"></param>
		/// <param name="connectorType"></param>
		public void LoadSchemaContext(string contextName, string connectionString, string databaseSchema, string connectorType)
		{
			// The base context cannot be replaced here; the call returns silently.
			if (contextName == "DefaultConnector")
			{
				return;
			}

			using (new SchemaWriterLock(_schemaLock))
			{
				try
				{
					// Builds a read-only schema for another database or schema and registers it
					// under contextName. If any step fails, the connector creator and any
					// registered entry are removed, so a failed load leaves no trace, and the
					// error is wrapped.
					_connectionManager.AddNewConnectorCreator(contextName, connectionString, databaseSchema);
					SchemaManager newSchemaManager = new SchemaManager(contextName, M42ConnectionFabric);
					ConfigureSchemaManager(newSchemaManager);
					newSchemaManager.BuildSchemaReadOnly();

					AddToSchemas(newSchemaManager);
				}
				catch (Exception ex)
				{
					_connectionManager.RemoveConnectorCreator(contextName);
					if (_loadedSchemas.ContainsKey(contextName))
					{
						_loadedSchemas.Remove(contextName);
					}
					throw new SPSDataEngineException(typeof(SPSDataEngine), ex, "InitializationError", new object[] { });
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="contextName"></param>
		/// <returns></returns>
		internal bool IsSchemaContextLoaded(string contextName)
		{
			// Waits for the reader lock without a time limit.
			using (new SchemaReaderLock(_schemaLock, Timeout.Infinite))
			{
				return _loadedSchemas.ContainsKey(contextName);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="contextName"></param>
		/// <param name="connectionString"></param>
		/// <param name="databaseSchema"></param>
		/// <param name="connectorType"></param>
		/// <returns></returns>
		internal bool IsSchemaContextLoaded(string contextName, string connectionString, string databaseSchema, string connectorType)
		{
			// Uses the configured reader lock timeout in seconds, multiplied into milliseconds.
			// Only the context name is checked; the other arguments do not affect the result.
			using (new SchemaReaderLock(_schemaLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
			{
				return _loadedSchemas.ContainsKey(contextName);
			}
		}
		#endregion

		/// <summary>
		/// 
		/// </summary>
		public void UnInitialize()
		{
			// Resets the engine to its state before initialization while holding the writer lock:
			// it stops the timer, forgets credentials, connectors, loaded schemas and preload
			// settings, and resets the pickup broker. A later Initialize call can then start
			// afresh.
			_log.Info("UnInitializing DataLayer");
			using (new SchemaWriterLock(_schemaLock))
			{
				_synchroniseTimer.Enabled = false;
				_historyInstaller.HistoryDatabaseName = null;
				_connectionString = null;
				_connectionManager.Clear();
				_baseSchemaManager = null;
				_loadedSchemas.Clear();
				_isInitialized = false;
				_hasCredentials = false;
				_preloadClassIds = null;
				_preloadTypeIds = null;
				_preLoaderProcessItem = null;
				_cultureIds = null;
				PickupBroker.Instance.Reset();
			}
		}

		#region Security

		/// <summary>
		/// 
		/// </summary>
		/// <param name="securityBaseClassId"></param>
		/// <param name="securityAttributeNames"></param>
		public void SecurityInitialize(Guid securityBaseClassId, string[] securityAttributeNames)
		{
			// Builds the security schema in its own new transaction, independent of any ambient
			// one, and commits it only if Build completes.
			using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope(SPSTransactionScopeOption.RequiresNew))
			{
				SecuritySchemaBuilder securityManager = new SecuritySchemaBuilder(_baseSchemaManager, SPSTransaction.Current);
				securityManager.Build(securityBaseClassId, securityAttributeNames, SPSTransaction.Current);
				spsTransactionScope.Complete();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="userFragmentId"></param>
		public void SecurityUserCacheRefresh(Guid userFragmentId)
		{
			// Does nothing when the engine is not initialized.
			if (_isInitialized)
				SecurityUserCacheRefresh(_connectionString, userFragmentId);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="userFragmentId"></param>
		public void SecurityUserCacheRefresh(string connectionString, Guid userFragmentId)
		{
			// Makes up to 5 attempts with no delay between them. Only DbException triggers a
			// retry, and the fifth failure is rethrown; any other exception escapes on the first
			// attempt. For example, two DbExceptions followed by a success give three attempts and
			// a normal return.
			for (int i = 1; i <= 5; i++)
			{
				// The stored procedure runs only if it exists; the Guid is formatted into the
				// command text in its default dashed form.
				string WithUserIDCommandText = string.Format(@"if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[usp_PLSC_UserRuleCacheRefresh]') and OBJECTPROPERTY(id, N'IsProcedure') = 1)
	exec dbo.[usp_PLSC_UserRuleCacheRefresh] @UserID='{0}'", userFragmentId);

				try
				{
					M42ConnectionFabric connectionFabric = new M42ConnectionFabric();
					// Each attempt opens its own connection with a SQL Server fabric built from
					// the given connection string, independent of the engine's own fabric.
					connectionFabric.Init(connectionString, "SQLServer");
					using (DbConnection connection = connectionFabric.CreateConnection())
					{
						connection.Open();
						IQueryCommand sqlCommand = new CommandFabric().GetCommand(connection);
						sqlCommand.ExecuteNonQuery(WithUserIDCommandText);
					}

					//update the cache in the running memory as well.
					if (_baseSchemaManager?.SecurityManager != null &&
						_baseSchemaManager.SecurityManager.IsSecurityInitialized)
					{
						// After the database cache is refreshed, the in-memory rule cache for the
						// same user is reset, but only if security is loaded.
						_baseSchemaManager.SecurityManager.ResetRuleCache(userFragmentId);
					}
				}
				catch (DbException)
				{
					if (i == 5) throw;
					continue;
				}

				return;
			}
		}
		#endregion

		#region SchemaBuilder

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public SchemaBuilder GetSchemaBuilder()
		{
			// Tries a lazy rebuild if credentials exist but the last build failed or was reset.
			if (!_isInitialized && _hasCredentials)
				ReInitialize();

			if (_isInitialized)
			{
				using (new SchemaReaderLock(_schemaLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
				{
					// Passes BaseSchemaManager, which takes the reader lock again;
					// ReaderWriterLock allows that nested read on the same thread.
					return new SchemaBuilder(BaseSchemaManager);
				}
			}
			throw new SPSDataEngineException(typeof(SPSDataEngine), "NotInitialized");
		}
		#endregion

		#region Schema To XML

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fileName"></param>
		public void SaveSchemaToXML(string fileName)
		{
			if (_isInitialized)
			{
				// Writes the currently loaded base schema to the given file.
				_baseSchemaManager.SaveSchemaToFile(fileName);
			}
			else
			{
				throw new SPSDataEngineException(typeof(SPSDataEngine), "NotInitialized");
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		/// <param name="directory"></param>
		/// <param name="initializationModes"></param>
		public void InitializeWithFileCache(string connectionString, string connectorType, string directory = null, InitializationModes initializationModes = InitializationModes.FullInitializationNoStagingNoLocalization)
		{
			// Initializes from a schema cache directory, by default the user's temp path; the
			// directory must already exist. This path does not take the schema writer lock and
			// does not check whether the engine is already initialized. The timer is enabled in
			// the finally block even when loading fails.
			if (directory == null)
			{
				directory = Path.GetTempPath();
			}
			if (!Directory.Exists(directory))
			{
				throw new SPSDataEngineException(typeof(SPSDataEngine), "FileCacheDirectoryNotExists", new object[] { directory });
			}
			_initializationMode = initializationModes;
			_connectionString = connectionString;
			_historyInstaller.Modes = initializationModes;

			//Create DataLayer Connection
			M42ConnectionFabric = new M42ConnectionFabric();
			M42ConnectionFabric.Init(connectionString, connectorType);
			// Sets up the default connector and reads the server compatibility level, as
			// ReInitialize does, before the cached schema is loaded.
			_connectionManager.InitDefaultSqlConnector(_connectionString);
			_sqlCompatibilityLevel = _connectionManager.GetDefaultConnector().CheckServerVersion();

			CommandTimeOut = GetCommandTimeOut();
			InstallationCommandTimeOut = GetInstallationTimeOut();
			_developerMode = GetDeveloperMode();
			_baseSchemaManager = new SchemaManager("DefaultConnector", M42ConnectionFabric);

			ConfigureSchemaManager(_baseSchemaManager);
			// Repeats an assignment ConfigureSchemaManager has already made; the result is the
			// same.
			_baseSchemaManager.LoadCultureIds = _cultureIds ?? new int[0];

			_hasCredentials = true;
			//Load Schema
			try
			{
				// Loads the schema from the file cache in the directory, passing the engine in as
				// well.
				_baseSchemaManager.InitWithFileCache(directory, this);
				AddToSchemas(_baseSchemaManager);

				string historyDBName = _baseSchemaManager.GetHistoryDatabaseName;
				if (historyDBName != null)
				{
					_historyInstaller.AddHistoryDatabase(historyDBName);
					_historyInstaller.CheckHistoryVersion(null, _baseSchemaManager);
				}
				_isInitialized = true;
			}
			catch
			{
				_isInitialized = false;
				throw;
			}
			finally
			{
				_synchroniseTimer.Enabled = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void BuildSchemaFromXML(string connectionString, string connectorType)
		{
			_connectionString = connectionString;
			M42ConnectionFabric = new M42ConnectionFabric();
			M42ConnectionFabric.Init(connectionString, connectorType);

			Assembly a = typeof(SPSDataEngine).Assembly;
			// Reads the schema definition embedded in this assembly as a manifest resource, rather
			// than from the database.
			Stream s = a.GetManifestResourceStream(@"talnerex.SPS.DataLayer.BasicSchema.xml");
			XmlReader reader = new XmlTextReader(s);
			SchemaDataSet newDataSet = new SchemaDataSet();
			newDataSet.ReadXml(reader, XmlReadMode.ReadSchema);

			BuildSchemaFromSchemaDataSet(newDataSet);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="connectionString"></param>
		/// <param name="connectorType"></param>
		public void BuildSchemaFromXML(string fileName, string connectionString, string connectorType)
		{
			_connectionString = connectionString;
			M42ConnectionFabric = new M42ConnectionFabric();
			M42ConnectionFabric.Init(connectionString, connectorType);

			SchemaDataSet newDataSet = new SchemaDataSet();
			// Reads the schema, including its XML schema definition, from the given file.
			newDataSet.ReadXml(fileName, XmlReadMode.ReadSchema);

			BuildSchemaFromSchemaDataSet(newDataSet);
		}
		#endregion

		/// <summary>
		/// With no argument, returns a connection from the engine's current fabric. With a
		/// connection string, builds a separate SQL Server fabric for that string, leaving the
		/// engine's fabric unchanged.
		/// </summary>
		internal DbConnection GetConnection(string connectionString = null)
		{
			if (connectionString == null)
				return M42ConnectionFabric.CreateConnection();

			M42ConnectionFabric factory = new M42ConnectionFabric();
			factory.Init(connectionString, "SQLServer");
			return factory.CreateConnection();
		}

		#region Accessors

		/// <summary>
		/// Replaced by each initialization and XML build; it is not cleared by UnInitialize.
		/// </summary>
		internal IM42ConnectionFabric M42ConnectionFabric
		{
			get; private set;
		}

		/// <summary>
		/// Shared by both BuildSchemaFromXML overloads. It sets up the default connector, builds
		/// the base manager from the dataset and registers it. Like InitializeWithFileCache, it
		/// runs without the writer lock.
		/// </summary>
		private void BuildSchemaFromSchemaDataSet(SchemaDataSet newDataSet)
		{
			_connectionManager.InitDefaultSqlConnector(_connectionString);
			_baseSchemaManager = new SchemaManager("DefaultConnector", M42ConnectionFabric);
			_hasCredentials = true;
			try
			{
				_baseSchemaManager.BuildSchemaFromDataSet(newDataSet);
				AddToSchemas(_baseSchemaManager);
				_isInitialized = true;
			}
			catch
			{
				_isInitialized = false;
				throw;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public void ResetPermissions()
		{
			// Only callers in the administrator role may reset rules to their defaults.
			if (!SecurityHelper.IsCurrentUserInAdministratorRole)
			{
				throw new SPSSecurityException(typeof(SPSDataEngine), "SecurityReset");
			}

			using (SPSTransaction transaction = new SPSTransaction())
			{
				_baseSchemaManager.SecurityManager.ResetSecurityRulesToDefault(transaction);
				// Set before the transaction is disposed at the end of the using block.
				transaction.Consistent = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void ReReadPermissions()
		{
			// Does nothing when security is not set up, but throws when the engine is not
			// initialized at all.
			if (_isInitialized)
			{
				if (_baseSchemaManager.SecurityManager != null)
				{
					using (new SchemaWriterLock(_schemaLock))
					{
						_baseSchemaManager.SecurityManager.ResetAttributeSecurity();
					}
				}
			}
			else
			{
				throw new SPSDataEngineException(typeof(SPSDataEngine), "NotInitialized");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsInitialized => _isInitialized;

		/// <summary>
		/// 
		/// </summary>
		public bool AllowInternalSchemaUpdates {
			set => _allowInternalSchemaUpdates = value;
			get => _allowInternalSchemaUpdates;
		}
		#endregion

		#region history database

		/// <summary>
		/// 
		/// </summary>
		/// <param name="newHistoryDatabaseName"></param>
		/// <param name="progressCallBack"></param>
		public void ChangeHistoryDatabase(string newHistoryDatabaseName, Action<int> progressCallBack = null)
		{
			// The installer is switched to FullInitialization before the move, whatever mode the
			// engine was initialized with.
			_historyInstaller.Modes = InitializationModes.FullInitialization;
			// Passes the installation timeout and an optional progress callback through to the
			// installer.
			_historyInstaller.ChangeHistoryDatabase(newHistoryDatabaseName, _baseSchemaManager, InstallationCommandTimeOut, progressCallBack);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="historyDatabaseName"></param>
		/// <param name="progressCallBack"></param>
		public void SetHistoryDatabase(string historyDatabaseName, Action<int> progressCallBack = null)
		{
			// Same mode switch as ChangeHistoryDatabase before delegating to the installer.
			_historyInstaller.Modes = InitializationModes.FullInitialization;
			_historyInstaller.SetHistoryDatabase(historyDatabaseName, _baseSchemaManager, InstallationCommandTimeOut, progressCallBack);
		}

		/// <summary>
		/// 
		/// </summary>
		public string HistoryDatabaseName => _historyInstaller.HistoryDatabaseName;

		/// <summary>
		/// 
		/// </summary>
		public string DatabaseName => _connectionManager.DatabaseName;

		#endregion

		#region ProductVersion

		/// <summary>
		/// 
		/// </summary>
		public string ProductVersion {
			// Each read and each write runs in a new independent transaction scope against the
			// schema manager of the caller's current schema context.
			get {
				string productVersion;
				using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope(SPSTransactionScopeOption.RequiresNew))
				{
					using (StaticCommand staticCommand = new StaticCommand(GetSchemaManagerForActualContext(), SPSTransaction.Current))
					{
						productVersion = staticCommand.GetProductVersion();
					}
					spsTransactionScope.Complete();
				}
				return productVersion;
			}

			set {

				// Blank values are rejected, as are writes while the engine is protected (see
				// IsProtected).
				if (string.IsNullOrWhiteSpace(value))
					throw new SPSDataEngineException(typeof(SPSDataEngine), "ProductVersionMustContainValue");

				if (IsProtected)
				{
					throw new SPSDataEngineException(typeof(SPSDataEngine), "UpdateOfVersionInProtectedMode");
				}

				using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope(SPSTransactionScopeOption.RequiresNew))
				{
					using (StaticCommand staticCommand = new StaticCommand(GetSchemaManagerForActualContext(), SPSTransaction.Current))
					{
						staticCommand.SetProductVersion(value);
					}
					spsTransactionScope.Complete();
				}
			}
		}

		internal void GetDatabaseforContext(string schemaContext, out string databaseName, out string databaseSchema)
		{
			// Delegates the lookup to the connection manager; the creator supplies both the
			// database name and the database schema for the context.
			IConnectorCreator creator = _connectionManager.GetConnectorCreator(schemaContext);
			databaseName = creator.DatabaseName;
			databaseSchema = creator.DatabaseSchema;
		}

		#endregion

		#region TimeOut

		/// <summary>
		/// 
		/// </summary>
		public int CommandTimeOut {
			get => _commandTimeOut;

			set {
				// Values of zero or below fall back to the default, e.g. 0 becomes 2000. Any
				// positive value is stored and logged only when it differs from the current one.
				if (value <= 0) {
					_commandTimeOut = _defaultTimeout;
					_log.Info($"The data layer timeout is set to its default value of {_commandTimeOut} sec");
				}
				else {
					if (_commandTimeOut != value) {
						_commandTimeOut = value;
						_log.Info($"The data layer timeout is set to {_commandTimeOut} sec");
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int InstallationCommandTimeOut {
			get => _installationCommandTimeout;

			set {
				// Same rules as CommandTimeOut but with the installation default, e.g. -1 becomes
				// 20000.
				if (value <= 0) {
					_installationCommandTimeout = _defaultInstallationTimeout;
					_log.Debug($"The installation command timeout is set to its default value of {_defaultInstallationTimeout} sec");
				}
				else {
					if (_installationCommandTimeout != value) {
						_installationCommandTimeout = value;
						_log.Debug($"The installation command timeout is set to {_installationCommandTimeout} sec");
					}
				}
			}
		}

		#endregion

		#region LcidsAndCultures


		/// <summary>
		/// Preload and cache language specific data table values.
		/// </summary>
		/// <param name="cultureIds"></param>
		public void LoadCultures(int[] cultureIds)
		{
			// Compares the new ids with the current ones as sets once the lengths match, so {1031,
			// 1033} and {1033, 1031} count as unchanged and cause no rebuild. Any change rebuilds
			// the schema if the engine is already initialized; otherwise the ids wait for the next
			// initialization.
			if (cultureIds == null || cultureIds.Length == 0)
			{
				throw new ArgumentException("LoadCultures called with null or empty array of lcid.", nameof(cultureIds));
			}
			if (_cultureIds != null && _cultureIds.Length == cultureIds.Length)
			{
				HashSet<int> current = new HashSet<int>(_cultureIds);
				HashSet<int> other = new HashSet<int>(cultureIds);
				if (current.SetEquals(other))
				{
					return;
				}
			}
			_cultureIds = cultureIds;
			if (_isInitialized)
			{
				ReInitialize();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public CultureInfo InvariantCulture { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public bool UseAlwaysNeutralCultures {
			get => _useAlwaysNeutralCultures;
			set => _useAlwaysNeutralCultures = value;
		}

		#endregion

		/// <summary>
		/// 
		/// </summary>
		public bool IsProtected {
			// Protection is lifted by either AllowInternalSchemaUpdates or developer mode; the
			// ProductVersion setter is refused while protected.
			get {
				if (_allowInternalSchemaUpdates || _developerMode) {
					return false;
				}
				return true;
			}
		}

		private void LoadDefaultCurrency()
		{
			try {
				// Only runs once the global configuration class exists in the loaded schema. It
				// reads the first row's currency code without security filtering; any failure,
				// such as an empty result or a missing value, is ignored and the code stays null.
				if (_baseSchemaManager != null && _baseSchemaManager.ContainsClass("SPSGlobalConfigurationClassBase")) {
					FragmentRequestBase request = new FragmentRequestBase("SPSGlobalConfigurationClassBase", ColumnSelectOption.List, "Currency.CurrencyCode as code")
					{
						SuppressSecurityColumns = true,
						SuppressTypeIDHelperColumn = true,
						RequestType = RequestType.Internal,
						IsSecured = IsSecured.Unsecured
					};
					request.Load();
					DataTable dataTable = request.DataSet.Tables[0];

					_currencyCode = (string)dataTable.Rows[0]["code"];
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Gets the connector Creator with a least given name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns>The connector Creator with a least given name</returns>
		internal IConnectorCreator GetConnectorCreatorByName(string name)
		{
			// Returns null instead of throwing when no creator with that name is registered.
			if (_connectionManager.TryGetConnectorCreator(name, out IConnectorCreator creator))
			{
				return creator;
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		internal IConnectorCreator GetDefaultConnector()
		{
			return _connectionManager.GetDefaultConnector();
		}

		private string SchemaVersionConnectionString {
			get {
				// Appends " SchemaVersionCheck" to the application name, so the polling
				// connections can be told apart on the server. For example, "Application Name=App"
				// becomes "Application Name=App SchemaVersionCheck". Strings without an
				// application name get a fixed one.
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = _connectionString;
				if (builder.ContainsKey("Application Name"))
				{
					builder["Application Name"] = builder["Application Name"]?.ToString() + " SchemaVersionCheck";
				}
				else
				{
					builder["Application Name"] = "Northwind SchemaVersionCheck";
				}
				return builder.ConnectionString;
			}
		}

		/// <summary>
		/// Polls for schema changes made elsewhere. The timer is stopped while the handler runs so
		/// polls cannot overlap. If no schema or no classes are loaded, it upgrades to the writer
		/// lock and rebuilds. Otherwise it compares the database's CustomVersionDate with the
		/// loaded one and rebuilds when they differ; when they match, it lets the security manager
		/// expire cached users. Exceptions are caught, and the finally block releases the lock and
		/// restarts the timer.
		/// </summary>
		private void OnSynchroniseTimerElapsed(object sender, ElapsedEventArgs e)
		{
			if (_hasCredentials)
			{
				try
				{
					_synchroniseTimer.Stop();

					// The configured timeout is in seconds and is converted to milliseconds here.
					_schemaLock.AcquireReaderLock(DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000);
					if (_baseSchemaManager == null || _baseSchemaManager.CountClass == 0)
					{
						// Upgrading keeps the same lock; DowngradeFromWriterLock with the cookie
						// restores the reader lock, which the finally block then releases.
						LockCookie cookie = _schemaLock.UpgradeToWriterLock(Timeout.Infinite);
						try
						{
							ReInitialize();
						}
						finally
						{
							_schemaLock.DowngradeFromWriterLock(ref cookie);
						}
						return;
					}

					// Without the version class, the schema version table cannot be polled, so
					// nothing more is done.
					if (!_baseSchemaManager.ContainsClass(SchemaManager.VersionClassGuid))
						return;

					IQueryCommand sqlCommand = new CommandFabric().GetCommand(SchemaVersionConnectionString);
					// READPAST skips rows locked by another transaction, so the poll does not wait
					// on a writer; a null result ends this poll.
					object customVersionDateObject = sqlCommand.ExecuteScalar("select CustomVersionDate from dbo.schemaversion with (READPAST)");

					if (customVersionDateObject == null)
					{
						return;
					}

					DateTime customVersionDate = (DateTime)customVersionDateObject;

					if (customVersionDate != _baseSchemaManager.CustomVersionDate)
					{
						LockCookie cookie = _schemaLock.UpgradeToWriterLock(Timeout.Infinite);
						try
						{
							// Calls StartBaseSchema directly instead of ReInitialize, because the
							// writer lock is already held and the connector is already set up.
							StartBaseSchema(null);
							GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, false);
						}
						finally
						{
							_schemaLock.DowngradeFromWriterLock(ref cookie);
						}
					}
					else
					{
						// This is to remove cache of unused users. This happens if a user logs out.
						if (_baseSchemaManager?.SecurityManager != null)
						{
							_baseSchemaManager.SecurityManager.OnCacheTimerElapsed();
						}
					}
				}
				catch
				{
				}
				finally
				{
					_schemaLock.ReleaseLock();
					_synchroniseTimer.Start();
				}
			}
		}

		/// <summary>
		/// Chooses the culture under which localized values are stored. With neutral cultures
		/// enabled, a specific culture is replaced by its parent, e.g. de-DE becomes de. Any
		/// culture whose LCID matches the engine's invariant culture or the framework's invariant
		/// culture is then mapped to the engine's invariant culture. For example, with neutral
		/// cultures on, en-US becomes en, whose LCID 9 matches, so InvariantCulture is returned.
		/// </summary>
		internal CultureInfo GetCultureUsedToStore(CultureInfo appliedCultureInfo)
		{
			CultureInfo result = appliedCultureInfo;
			if (_useAlwaysNeutralCultures && !appliedCultureInfo.IsNeutralCulture)
			{
				result = appliedCultureInfo.Parent;
			}
			if (result.LCID == InvariantCulture.LCID || result.LCID == CultureInfo.InvariantCulture.LCID)
			{
				result = InvariantCulture;
			}
			return result;
		}

		internal int GetLcidUsedToStore(int lcid)
		{
			// Builds the culture from the LCID; an LCID the platform does not know throws here.
			CultureInfo cultureInfo = new CultureInfo(lcid);
			return GetCultureUsedToStore(cultureInfo).LCID;
		}

		internal bool IsInvariantCulture(int lcid)
		{
			return IsInvariantCulture(new CultureInfo(lcid));
		}

		internal bool IsInvariantCulture(CultureInfo cultureInfo)
		{
			// True when the storage culture maps to either invariant LCID; given how
			// GetCultureUsedToStore maps cultures, this means en (while InvariantCulture stays en)
			// or its region variants with neutral cultures on.
			if (GetCultureUsedToStore(cultureInfo).LCID == InvariantCulture.LCID ||
				GetCultureUsedToStore(cultureInfo).LCID == CultureInfo.InvariantCulture.LCID)
			{
				return true;
			}
			return false;
		}

		private static int GetInstallationTimeOut()
		{
			// Reads the installation timeout setting, falling back to 20000.
			return ReadTimeOut("talnerex.SPS.DataLayer-installationTimeOut", _defaultInstallationTimeout);
		}

		private static int GetCommandTimeOut()
		{
			// Reads the command timeout setting, falling back to 2000.
			return ReadTimeOut("talnerex.SPS.DataLayer-commandTimeOut", _defaultTimeout);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static bool GetDeveloperMode()
		{
			// Any failure in the licensing lookup is treated as developer mode being off.
			try {
				return LicensingProvider.GetDeveloperMode();
			}
			catch {
				return false;
			}
		}

		private static int ReadTimeOut(string settingsName, int defaultTimeout)
		{
			// Returns the configured number if it is positive. A missing or empty setting, a value
			// that does not parse (e.g. "abc"), or a value of zero or below (e.g. "-5") gives the
			// default. Parse failures are logged; out-of-range values are not.
			int timeOut = 0;
			try
			{
				Valnonex.Common.IConfigurationProvider configuration = ConfigurationProviderResolver.ConfigurationProvider;
				string strTimeOut = configuration[settingsName];
				if (!string.IsNullOrEmpty(strTimeOut))
				{
					timeOut = int.Parse(strTimeOut);
				}
			}
			catch (Exception ex)
			{
				_log.Debug($"Can not read timeout settings with name '{settingsName}'", ex);
				_log.Info($"Timeout settings: \"{settingsName}\" cannot be read, using default {defaultTimeout}");
			}
			return timeOut <= 0 ? defaultTimeout : timeOut;
		}

		/// <summary>
		/// 
		/// </summary>
		public string ConnectionString => _connectionString;

		/// <summary>
		/// Exposes the same lock used internally, so other data layer classes can coordinate with
		/// schema rebuilds.
		/// </summary>
		internal ReaderWriterLock SchemaLock => _schemaLock;

		internal SchemaManager GetSchemaManagerForActualContext()
		{
			// Resolves the schema context from the current SchemaContextData, so the result
			// depends on the calling context.
			return GetSchemaManagerForContext(SchemaContextData.CurrentData.SchemaContext);
		}

		/// <summary>
		/// Tries a lazy rebuild when credentials exist but no schema is loaded. An unknown context
		/// name makes the dictionary indexer throw KeyNotFoundException rather than return null.
		/// </summary>
		internal SchemaManager GetSchemaManagerForContext(string schemaContext)
		{
			using (new SchemaReaderLock(_schemaLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
			{
				if (!_isInitialized && _hasCredentials)
				{
					ReInitialize();
				}
				if (_isInitialized)
				{
					return _loadedSchemas[schemaContext];
				}
				throw new SPSDataEngineException(typeof(SPSDataEngine), "NotInitialized");
			}
		}

		internal SchemaManager BaseSchemaManager
		{
			// Same lazy rebuild and NotInitialized rules as GetSchemaManagerForContext, but always
			// returns the base manager.
			get {
				using (new SchemaReaderLock(_schemaLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
				{
					if (!_isInitialized && _hasCredentials)
					{
						ReInitialize();
					}
					if (_isInitialized)
					{
						return _baseSchemaManager;
					}
					throw new SPSDataEngineException(typeof(SPSDataEngine), "NotInitialized");
				}
			}
		}

		/// <summary>
		/// Set by ReInitialize and InitializeWithFileCache from the server version check; it stays
		/// at its default until one of them has run.
		/// </summary>
		internal SqlCompatibilityLevel SqlCompatibilityLevel => _sqlCompatibilityLevel;

	}

	#endregion
}
