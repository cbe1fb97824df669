/*
 * Keeps pickup tables in one shared DataSet, loads them from the database through fragment
 * requests, serves filtered copies and writes edits back. Every cache access runs under the
 * engine's schema ReaderWriterLock through SchemaReaderLock and SchemaWriterLock, and readers
 * upgrade to a writer only when the cache is stale. Staleness is tracked by two flags plus the
 * schema manager's InternalVersion. Once a load has read the CustomPickupVersionDate column, a
 * timer polls it every five seconds; on a mismatch it marks the cache stale and raises
 * OnDataExternallyChanged. A successful write stores a new version date and keeps it as the known
 * version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using Valnonex.Common;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer
{
	public class PickupBroker
	{
		private static readonly ILog _log = LogFactory.GetLog();

		/// <summary>
		/// Singleton instance, created on first access of Instance with double-checked locking;
		/// volatile so the null check outside the lock sees a fully built object.
		/// </summary>
		private static volatile PickupBroker _instance = null;
		private static readonly object _lockObject = new object();

		/// <summary>
		/// Row filters for DataTable selection: nonzero Hidden selects hidden values and zero
		/// selects visible ones.
		/// </summary>
		private const string _pickupValueHiddenWhere = "Hidden <> 0";
		private const string _pickupValueNotHiddenWhere = "Hidden = 0";
		/// <summary>
		/// Wraps the caller's filter in parentheses so an OR inside it cannot bypass the hidden
		/// condition, e.g. "A=1 OR B=2" becomes "((A=1 OR B=2) AND Hidden = 0)".
		/// </summary>
		private const string _whereCombineFormat = "(({0}) AND {1})";
		/// <summary>
		/// The HH specifier is the 24-hour clock, so a UTC time of 15:04:05 is written as 15:04:05.
		/// </summary>
		private const string Iso8601UtcDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

		/// <summary>
		/// Serializes timer callbacks in SyncPickupData.
		/// </summary>
		private readonly object _syncRoot = new object();
		/// <summary>
		/// Guards the event's delegate field for add, remove and invocation in
		/// CheckDataExternallyChangedBeforeWrite.
		/// </summary>
		private readonly object _eventLock = new object();
		private System.Action _onDataExternallyChanged = null;
		/// <summary>
		/// The engine's schema lock, shared with schema code, so pickup cache updates and schema
		/// work exclude each other.
		/// </summary>
		private readonly ReaderWriterLock _cacheLock;

		/// <summary>
		/// Holds every pickup table loaded so far; callers only ever receive copies of it or of its
		/// tables.
		/// </summary>
		private DataSet _pickupDataSet;
		/// <summary>
		/// False means the next access must reload or reset the cache.
		/// </summary>
		private bool _isDataSetCurrent;
		/// <summary>
		/// True only after ReadPickupDataSetUnLocked has loaded every pickup class; lazy per-table
		/// loads leave it false.
		/// </summary>
		private bool _isDataCompleteLoaded;

		/// <summary>
		/// InternalVersion of the schema at the last load; IsSchemaChanged compares against it.
		/// Reset sets it to MinValue so the next check reports a change.
		/// </summary>
		private DateTime _schemaVersion = DateTime.MinValue;

		/// <summary>
		/// Built over the current _pickupDataSet and used to produce table copies with language
		/// values.
		/// </summary>
		private DataStructureHelper _dataStructureHelper;

		/// <summary>
		/// Poll period in milliseconds for both the first due time and the repeat interval.
		/// </summary>
		private const int _syncInterval = 5000;
		/// <summary>
		/// Last known CustomPickupVersionDate; null until the first load, which also starts the
		/// timer.
		/// </summary>
		private DateTime? _dataVersion;
		/// <summary>
		/// Set while a timer callback runs so overlapping callbacks return at once.
		/// </summary>
		private bool _isSynchronizing;
		private readonly Timer _syncTimer;

		/// <summary>
		/// Raised when the stored version date differs from _dataVersion, either from the timer
		/// thread or from a check before a write.
		/// </summary>
		public event System.Action OnDataExternallyChanged
		{
			add
			{
				lock (_eventLock)
				{
					_onDataExternallyChanged += value;
				}
			}
			remove
			{
				lock (_eventLock)
				{
					_onDataExternallyChanged -= value;
				}
			}
		}

		public static PickupBroker Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_lockObject)
					{
						if (_instance == null)
						{
							_instance = new PickupBroker();
						}
					}
				}
				return _instance;
			}
		}

		private PickupBroker()
		{
			// So we'll reload the data set upon next reference
			_isDataSetCurrent = false;

			// So we will know whether we have I18N data present
			_isDataCompleteLoaded = false;

			// Uses the engine's schema lock rather than a private one.
			_cacheLock = SPSDataEngine.Instance().SchemaLock;

			// Created without a due time, so no callback fires until the first load calls Change.
			_syncTimer = new Timer(SyncPickupData);
		}

		/// <summary>
		/// Only clears the flag; the next read either reloads everything or resets to an empty set,
		/// depending on which accessor runs.
		/// </summary>
		internal void ResetBroker()
		{
			// So we'll reload the data set upon next reference
			_isDataSetCurrent = false;
		}

		/// <summary>
		/// needs a read lock
		/// </summary>
		private void ReadPickupDataSetUnLocked()
		{
			// Fast path: the cache is current, complete and built for the present schema.
			if (_isDataSetCurrent
				&& _isDataCompleteLoaded
				&& !IsSchemaChanged())
			{
				return;
			}

			// Loads into a temporary set so an exception during the load leaves the existing cache
			// in place.
			DataSet tmpPickupDataSet = new DataSet("PickupDataSet");

			LoadPickupDataSetUnLocked(tmpPickupDataSet);

			// Swaps in the new set, records the schema version and rebuilds the helper over it.
			if (!(_isDataSetCurrent && _isDataCompleteLoaded) || IsSchemaChanged())
			{
				SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
				_schemaVersion = schemaManager.InternalVersion;
				_pickupDataSet = tmpPickupDataSet;

				// Only the first load reads the database version and starts polling; later loads
				// keep _dataVersion so the timer's comparison still detects changes made since
				// then.
				if (!_dataVersion.HasValue)
				{
					_dataVersion = GetCustomPickupVersionDate();
					_syncTimer.Change(_syncInterval, _syncInterval);
				}
				_isDataSetCurrent = true;
				_isDataCompleteLoaded = true;
				_dataStructureHelper = new DataStructureHelper(_pickupDataSet);
			}
		}

		/// <summary>
		/// needs a read and write lock
		/// </summary>
		private void ResetPickupDataSetUnLocked()
		{
			// Replaces the cache with an empty set instead of loading it; tables then fill one by
			// one through LoadPickupDataTableUnLocked. Recording the current schema version stops
			// IsSchemaChanged from firing again at once.
			if (!_isDataSetCurrent || IsSchemaChanged())
			{
				Reset();

				_schemaVersion = SPSDataEngine.Instance().BaseSchemaManager.InternalVersion;
			}
		}

		internal void Reset()
		{
			// Marks an empty set as current but not complete, so GetPickupDataSet still triggers a
			// full load.
			_pickupDataSet = new DataSet("PickupDataSetReset");
			_dataStructureHelper = new DataStructureHelper(_pickupDataSet);
			_schemaVersion = DateTime.MinValue;

			// So we will know whether we have I18N data present
			_isDataCompleteLoaded = false;
			_isDataSetCurrent = true;
		}

		/// <summary>
		/// Reloads one pickup from the database under a writer lock. If its table is not cached
		/// yet, it is loaded lazily; otherwise the rows of the base and language tables are cleared
		/// and refilled from a fresh load. This keeps the existing DataTable objects and their
		/// relations.
		/// </summary>
		public void ReloadPickupTable(string pickupName)
		{
			try
			{
				using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
				{
					DataSet tmpPickupDataSet = new DataSet("PickupDataSet");
					LoadPickupDataSetUnLocked(tmpPickupDataSet, pickupName);

					if (!_dataVersion.HasValue)
					{
						_dataVersion = GetCustomPickupVersionDate();
						_syncTimer.Change(_syncInterval, _syncInterval);
					}

					SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
					ObjectClass pickupClass = schemaManager.PickupObjectClasses[pickupName];
					if (_pickupDataSet != null && pickupClass != null)
					{
						if (!_pickupDataSet.Tables.Contains(pickupClass.Name))
						{
							LoadPickupDataTableUnLocked(pickupClass.Name);
						}
						else
						{
							string languageTableName = string.Empty;
							if (pickupClass.LanguageClassID != Guid.Empty)
							{
								ObjectClass languageClass = SPSDataEngine.Instance().BaseSchemaManager.GetClass(pickupClass.LanguageClassID);
								if (languageClass != null && _pickupDataSet.Tables.Contains(languageClass.Name))
								{
									// DataTable "pickupTable-CI"
									languageTableName = languageClass.Name;
									_pickupDataSet.Tables[languageClass.Name].Rows.Clear();
								}
							}

							// The language table is cleared before the base table.
							_pickupDataSet.Tables[pickupClass.Name].Rows.Clear();

							if (tmpPickupDataSet.Tables.Contains(pickupClass.Name))
							{
								foreach (DataRow tableRow in tmpPickupDataSet.Tables[pickupClass.Name].Rows)
								{
									_pickupDataSet.Tables[pickupClass.Name].ImportRow(tableRow);
								}
							}

							if (pickupClass.LanguageClassID != Guid.Empty)
							{
								// The language table's name in the fresh set is looked up by class
								// ID from the schema reader.
								string ciTableName = SPSDataEngineSchemaReader.ClassGetNameFromID(pickupClass.LanguageClassID);

								if (tmpPickupDataSet.Tables.Contains(ciTableName))
								{
									foreach (DataRow ciRow in tmpPickupDataSet.Tables[ciTableName].Rows)
									{
										_pickupDataSet.Tables[languageTableName].ImportRow(ciRow);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Logs and rethrows; the using block has already released the writer lock.
				_log.Error("Error Message: {0}; StackTrace: {1}; Source: {2}", e.Message, e.StackTrace, e.Source);
				throw;
			}
		}

		/// <summary>
		///  Description:
		/// This method returns the complete pickup dataSet
		/// without any concurrency protection
		/// </summary>
		private static void LoadPickupDataSetUnLocked(DataSet dataSet, string pickupName = null)
		{
			// Builds one FragmentRequestList with a request for each pickup class and its language
			// class, and loads them into the given set in one Load call. A null or empty
			// pickupName selects every pickup class. displayExpression is passed by reference so a
			// failed parse for the pickup class clears it, and the language class request then
			// gets no DisplayExpression column.
			SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
			FragmentRequestList requestList = new FragmentRequestList
			{
				ListDataSet = dataSet,
				IsSecured = IsSecured.Unsecured,
			};

			if (!string.IsNullOrEmpty(pickupName))
			{
				schemaManager.GetClass(pickupName);
			}

			foreach (var pickupClass in schemaManager.PickupObjectClasses.Filter(c => string.IsNullOrEmpty(pickupName) || c.Name == pickupName))
			{
				string displayExpression = null;

				if (pickupClass.MetaInfo.ContainsKey("DisplayExpression"))
				{
					displayExpression = pickupClass.MetaInfo["DisplayExpression"].Value;
				}

				requestList.Add(GetFragmentRequest(pickupClass, ref displayExpression));

				if (pickupClass.LanguageClassID != Guid.Empty)
				{
					ObjectClass languageClass = schemaManager.ObjectClasses[pickupClass.LanguageClassID];
					requestList.Add(GetFragmentRequest(languageClass, ref displayExpression));
				}
			}

			if (requestList.Count > 0)
			{
				// Switches both thread cultures to invariant for the load and restores the
				// caller's cultures in finally, even when Load throws.
				CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
				CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;

				try
				{
					Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
					Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
					requestList.IsSecured = IsSecured.Unsecured;
					requestList.RequestType = RequestType.Internal;
					requestList.Load();
				}

				finally
				{
					Thread.CurrentThread.CurrentCulture = currentCulture;
					Thread.CurrentThread.CurrentUICulture = currentUICulture;
				}

				// Relations are added only after the load, because AddLanguageRelation requires
				// both tables to be present in the set.
				foreach (var pickupClass in schemaManager.PickupObjectClasses.Filter(c => string.IsNullOrEmpty(pickupName) || c.Name == pickupName))
				{
					// Check if we have a language table

					DataSet requestedDataSet = requestList.ListDataSet;
					AddLanguageRelation(pickupClass, requestedDataSet);
				}
			}
		}

		/// <summary>
		/// Adds the relation given by the language class's "Owner" attribute, and only when both
		/// tables are present. A pickup without a language class, or a language class without
		/// Owner, is left unchanged.
		/// </summary>
		private static void AddLanguageRelation(ObjectClass pickupClass, DataSet requestListListDataSet)
		{
			SchemaManager schemaManager = pickupClass.SchemaManager;
			if (pickupClass.LanguageClassID != Guid.Empty)
			{
				if (schemaManager.ContainsClass(pickupClass.LanguageClassID))
				{
					ObjectClass languageClass = schemaManager.GetClass(pickupClass.LanguageClassID);

					if (languageClass.AttributeTable.Contains("Owner"))
					{
						IAttribute attribute = languageClass.AttributeTable["Owner"];

						if (requestListListDataSet.Tables.Contains(attribute.RelationOtherSide.Name)
							&& requestListListDataSet.Tables.Contains(attribute.BelongsToSchemaObjectClass.Name))
						{
							ObjectBroker.AddRelationToDataset(requestListListDataSet, attribute);
						}
					}
				}
			}
		}

		/// <summary>
		/// needs a read lock, need a write lock could be created as pickup datatable must be loaded
		/// </summary>
		private void LoadPickupDataTableUnLocked(string tableName)
		{
			SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;

			// Starts a fresh, incomplete set when there is none, when it is stale or when the
			// schema changed; tables loaded earlier are dropped then.
			if (!(_pickupDataSet != null && _isDataSetCurrent) || schemaManager.InternalVersion != _schemaVersion)
			{
				_pickupDataSet = new DataSet("PickupDataSet");
				_isDataCompleteLoaded = false;
				_isDataSetCurrent = true;
				_schemaVersion = schemaManager.InternalVersion;
			}

			// Loads only the requested table; tableName is used as the pickup filter, so a name
			// that is not a pickup class adds no table.
			if (!_pickupDataSet.Tables.Contains(tableName))
			{
				LoadPickupDataSetUnLocked(_pickupDataSet, tableName);

				if (!_dataVersion.HasValue)
				{
					_dataVersion = GetCustomPickupVersionDate();
					_syncTimer.Change(_syncInterval, _syncInterval);
				}
			}
		}

		/// <summary>
		/// Requests all columns, including Hidden. For a pickup "Color" with DisplayExpression
		/// "Name" and a language class "Color-CI", the base request gets "Name as
		/// DisplayExpression" and the language request gets "Subquery([Color-CI] as
		/// ci,ci[Name],base.id=ci.id) as DisplayExpression".
		/// </summary>
		private static FragmentRequestBase GetFragmentRequest(ObjectClass requestClass, ref string displayExpression)
		{
			FragmentRequestBase request = new FragmentRequestBase(requestClass, ColumnSelectOption.All, null) // includes Hidden
			{
				IsTrivial = true
			};

			string complementedDisplayExpression;

			if (requestClass.ClassType == ObjectClassType.LanguageClass)
			{
				request.TableDepthForFragmentTable = 1;   // language class must be read only on table depth 0 (to avoid retrieving all culture infos)
				complementedDisplayExpression = "Subquery([" + requestClass.Name + "] as ci,ci[" + displayExpression + "],base.id=ci.id) as DisplayExpression";
			}
			else
			{
				request.TableDepthForFragmentTable = 0;
				complementedDisplayExpression = displayExpression + " as DisplayExpression";
			}

			// Parses the expression against the class schema before attaching it. On failure the
			// error is logged only for non-language classes, and displayExpression is set to null.
			if (!string.IsNullOrEmpty(displayExpression))
			{
				try
				{
					ColumnExpressionParser displayExpressionParser = new ColumnExpressionParser();
					displayExpressionParser.ParseAndAddSchemaInfo(requestClass.ID, complementedDisplayExpression);
					request.ColumnSelectOption = request.ColumnSelectOption | ColumnSelectOption.List;
					request.AdditionalColumns = complementedDisplayExpression;
				}
				catch (Exception exception)
				{
					if (requestClass.ClassType != ObjectClassType.LanguageClass)
					{
						_log.Error("Error resolving DisplayExpression \"{0}\" of pickup [{1}], the exception message is: \"{2}\"", displayExpression, requestClass.Name, exception.Message);
					}

					displayExpression = null;
				}
			}

			return request;
		}

		/// <summary>
		/// Reads the version date in a separate new transaction. The readpast hint skips locked
		/// rows, and the result stays default(DateTime) when no row is read. The value is marked as
		/// UTC.
		/// </summary>
		private static DateTime GetCustomPickupVersionDate()
		{
			DateTime result = default(DateTime);

			using (var scope = new SPSTransactionScope(SPSTransactionScopeOption.RequiresNew) { DisableHistory = true })
			{
				var cmd = DirectDbCommand.ConnectionCreator().CreateCommand();
				cmd.CommandText = "select CustomPickupVersionDate from dbo.SchemaVersion with (readpast)";
				DirectDbCommand.ExecuteReader(cmd, reader => result = DateTime.SpecifyKind(reader.GetDateTime(0), DateTimeKind.Utc));
				scope.Complete();
			}
			return result;
		}

		/// <summary>
		/// Formatting to whole seconds and parsing back drops fractional seconds. The same value is
		/// written through an update command in the current transaction and then returned.
		/// </summary>
		private static DateTime SetCustomPickupVersionDate()
		{
			var ts = DateTime.UtcNow;
			var result = DateTime.Parse(ts.ToString(Iso8601UtcDateTimeFormat));
			var dtUtc =
				DateTime.SpecifyKind(result, DateTimeKind.Utc);
			var udpateCommand = new Command.UpdateQueryCommand(SchemaManager.VersionClassGuid, "CustomPickupVersionDate", $"'{dtUtc.ToString(Iso8601UtcDateTimeFormat)}' as CustomPickupVersionDate", null)
			{
				SPSTransaction = SPSTransaction.Current
			};
			udpateCommand.Execute();
			return dtUtc;
		}

		/// <summary>
		/// Writes the modified pickup data set into the database ignoring security and with no history
		/// </summary>
		internal DateTime WritePickupDataSet(DataSet dataSet)
		{
			// Writes all table changes without security checks, stores a new version date and
			// commits both in one scope. Any exception leaves the scope uncompleted, and a
			// concurrency conflict is rethrown as the engine's concurrency exception.
			SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;

			using (var transactionScope = new SPSTransactionScope())
			{

				using (var updateCommandBuilder = new UpdateCommandBuilder(schemaManager, SPSTransaction.Current))
				{
					try
					{
						updateCommandBuilder.UpdateUnsecure(dataSet.Tables);
						var ret = SetCustomPickupVersionDate();
						transactionScope.Complete();
						return ret;
					}
					catch (DBConcurrencyException dbConcurrencyException)
					{
						throw new SPSDataEngineConcurrencyException(typeof(PickupBroker), dbConcurrencyException, "ObjectUpdatedByOtherProcess");
					}
				}
			}
		}

		public DataSet GetPickupDataSet()
		{
			// The configured timeout is in seconds, so it is multiplied by 1000 for the lock. The
			// lock is upgraded to writer only when a full load is needed, and a copy is returned
			// so callers cannot change the cache.
			using (SchemaReaderLock readerLock = new SchemaReaderLock(_cacheLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
			{
				if (!(_isDataSetCurrent && _isDataCompleteLoaded) || IsSchemaChanged())
				{
					using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
					{
						ReadPickupDataSetUnLocked();
					}
				}

				return _pickupDataSet.Copy();
			}
		}

		/// <summary>
		///  Description:
		/// This method returns a data set to be used by a separate data layer user.<br />
		/// <br />
		/// The dataset contains only one single pickup DataTable, which is primarly meant to be used to manipulate
		/// the pickup data table and write it back to the DataLayer again.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public DataSet GetPickupDataForUpdate(string tableName)
		{
			SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
			// An unknown or non-pickup name throws before any lock is taken.
			if (!schemaManager.PickupObjectClasses.Contains(tableName))
				throw new SPSDataEngineException(tableName + " is no valid pickup name");

			var pickupClass = schemaManager.PickupObjectClasses[tableName];
			using (SchemaReaderLock readerLock = new SchemaReaderLock(_cacheLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
			{
				// Always takes the writer lock because LoadPickupDataTableUnLocked may replace the
				// cache.
				using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
				{
					LoadPickupDataTableUnLocked(tableName);

					DataSet resultSet = new DataSet();

					if (_pickupDataSet.Tables.Contains(tableName))
					{
						resultSet.Tables.Add(_pickupDataSet.Tables[tableName].Copy());

						if (_pickupDataSet.Tables.Contains(tableName + "-CI") == true)
						{
							resultSet.Tables.Add(_pickupDataSet.Tables[tableName + "-CI"].Copy());
							AddLanguageRelation(pickupClass, resultSet);
						}
					}

					// AcceptChanges makes the copied rows unchanged, so only edits the caller
					// makes later count as changes when merged and written.
					resultSet.AcceptChanges();

					return resultSet;
				}
			}
		}

		//****************************************************************************
		//***************** 		 GetPickupDataTable multiple 		********************
		//****************************************************************************
		public DataTable GetPickupAllDataTable(string tableName)
		{
			return GetPickupAllDataTable(tableName, null, null);
		}

		/// <summary>
		/// Includes hidden and visible values; the caller's filter is applied unchanged.
		/// </summary>
		public DataTable GetPickupAllDataTable(string tableName, string where, string sort)
		{
			return GetPickupDataTableInternal(tableName, where, sort);
		}

		//****************************************************************************
		//****************			 GetPickupDataTable			 ********************
		//****************************************************************************
		public DataTable GetPickupDataTable(string tableName)
		{
			return GetPickupDataTable(tableName, null, null);
		}

		/// <summary>
		/// Visible values only; the caller's filter is combined with Hidden = 0.
		/// </summary>
		public DataTable GetPickupDataTable(string tableName, string where, string sort)
		{
			return GetPickupDataTableInternal(tableName, GetFinalWhereCondition(where, _pickupValueNotHiddenWhere), sort);
		}

		//****************************************************************************
		//*************** 		 GetPickupHiddenDataTable multiple 		****************
		//****************************************************************************
		public DataTable GetPickupHiddenDataTable(string tableName)
		{
			return GetPickupHiddenDataTable(tableName, null, null);
		}

		/// <summary>
		/// Hidden values only; the caller's filter is combined with Hidden &lt;&gt; 0.
		/// </summary>
		public DataTable GetPickupHiddenDataTable(string tableName, string where, string sort)
		{
			return GetPickupDataTableInternal(tableName, GetFinalWhereCondition(where, _pickupValueHiddenWhere), sort);
		}

		private DataTable GetPickupDataTableInternal(string tableName, string where, string sort)
		{
			// A stale cache or schema change resets to an empty set rather than loading
			// everything, then only the requested table is loaded. It returns null when the table
			// still cannot be loaded.
			using (SchemaReaderLock readerLock = new SchemaReaderLock(_cacheLock, DataLayerConfigurationManager.QueryOptimization.SchemaReaderLockTimeout * 1000))
			{
				if (!_isDataSetCurrent || IsSchemaChanged())
				{
					using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
					{
						ResetPickupDataSetUnLocked();
					}
				}

				if (!_pickupDataSet.Tables.Contains(tableName))
				{
					using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
					{
						LoadPickupDataTableUnLocked(tableName);
					}
				}

				if (_pickupDataSet.Tables.Contains(tableName))
				{
					SchemaClassTable<ObjectClass> objectClasses = SPSDataEngineSchemaReader.ObjectClasses;
					ObjectClass cReaderClass = objectClasses[tableName];

					// Language-dependent columns and DisplayExpression are the columns handed to
					// the helper's CI copy.
					List<string> columnsToCopy = cReaderClass.AttributeTable.Where(attr => attr.LanguageDependent == LanguageDependent.Supported).Select(attr => attr.Name).ToList();
					columnsToCopy.Add("DisplayExpression");

					DataTable resultTable = _dataStructureHelper.CopyTableWithCiValues(_pickupDataSet.Tables[tableName], where, sort, columnsToCopy);
					resultTable.AcceptChanges();

					return resultTable;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// An empty caller filter yields just the hidden condition, and an empty hidden condition
		/// yields just the caller filter. Otherwise both are combined, e.g. "Code=3" with "Hidden =
		/// 0" gives "((Code=3) AND Hidden = 0)".
		/// </summary>
		private static string GetFinalWhereCondition(string externalWhere, string hiddenCondition)
		{
			string completeCondition;
			if (string.IsNullOrEmpty(externalWhere))
			{
				completeCondition = hiddenCondition;
			}
			else
			{
				if (string.IsNullOrEmpty(hiddenCondition))
				{
					completeCondition = externalWhere;
				}
				else
				{
					completeCondition = string.Format(_whereCombineFormat, externalWhere, hiddenCondition);
				}
			}
			return completeCondition;
		}

		/// <summary>
		/// This method determines whether a pickup with the given pickupName exists
		/// </summary>
		/// <param name="pickupName"></param>
		/// <returns></returns>
		public bool PickupExists(string pickupName)
		{
			// True only for an existing class whose type is PickupValueClass.
			if (SPSDataEngineSchemaReader.ObjectClasses.Contains(pickupName))
			{
				ObjectClass cClass = SPSDataEngineSchemaReader.ObjectClasses[pickupName];

				if (cClass.ClassType == ObjectClassType.PickupValueClass)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This method determines whether the class has the specified attribute
		/// </summary>
		/// <param name="pickupClassName"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public bool PickupHasAttribute(string pickupClassName, string attributeName)
		{
			if (PickupExists(pickupClassName))
			{
				ObjectClass pickupClass = SPSDataEngineSchemaReader.ObjectClasses[pickupClassName];

				if (pickupClass.AttributeTable.Contains(attributeName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This method returns string values from pickup tables.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="displayAttributeName"></param>
		/// <param name="lookupAttributeName"></param>
		/// <param name="lookupValue"></param>
		/// <returns></returns>
		public string GetPickupValueString(string tableName, string displayAttributeName, string lookupAttributeName, int lookupValue)
		{
			CheckAttribute(tableName, displayAttributeName, AttributeType.StringType);
			return GetPickupValue(tableName, displayAttributeName, lookupAttributeName, lookupValue) as string;
		}

		/// <summary>
		/// This method returns integer values from pickup tables.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="displayAttributeName"></param>
		/// <param name="lookupAttributeName"></param>
		/// <param name="lookupValue"></param>
		/// <returns></returns>
		public int GetPickupValueInt(string tableName, string displayAttributeName, string lookupAttributeName, int lookupValue)
		{
			CheckAttribute(tableName, displayAttributeName, AttributeType.IntType);
			// When no single row matches, GetPickupValue returns null and this unboxing cast
			// throws.
			return (int)GetPickupValue(tableName, displayAttributeName, lookupAttributeName, lookupValue);
		}

		/// <summary>
		/// This method returns values from pickup tables.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="displayAttributeName"></param>
		/// <param name="lookupAttributeName"></param>
		/// <param name="lookupValue"></param>
		/// <returns></returns>
		public object GetPickupValue(string tableName, string displayAttributeName, string lookupAttributeName, int lookupValue)
		{
			CheckAttribute(tableName, lookupAttributeName, AttributeType.IntType);
			// The filter "lookup=value" is applied to all rows, including hidden ones. Zero
			// matches and duplicate matches both return null.
			DataTable pickupTable = GetPickupAllDataTable(tableName, lookupAttributeName + "=" + lookupValue.ToString(), null);
			if (pickupTable.Rows.Count == 1)
			{
				return pickupTable.Rows[0][displayAttributeName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// This method updates the pickup dataset into the database and refreshes the local pickup cache.
		/// </summary>
		/// <param name="pickupDataSet"></param>
		/// <returns></returns>
		/// <exception cref="DBConcurrencyException"></exception>
		public DataSet UpdatePickupDataSet(DataSet pickupDataSet)
		{
			using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
			{
				// Reloads the whole cache if it is stale, incomplete, from another schema or
				// changed externally. The external check also raises the event.
				if (!(_isDataSetCurrent && _isDataCompleteLoaded && !IsSchemaChanged()) || CheckDataExternallyChangedBeforeWrite())
				{
					ReadPickupDataSetUnLocked();
				}

				// Incoming values overwrite cached ones. A table or column missing from the cache
				// makes Merge throw before anything is written.
				_pickupDataSet.Merge(pickupDataSet, false, MissingSchemaAction.Error);
				try
				{
					_dataStructureHelper.DataSet = _pickupDataSet;
					_dataVersion = WritePickupDataSet(_pickupDataSet);
				}
				catch
				{
					// On a failed write the merged edits are discarded by reloading from the
					// database, and then the exception is rethrown.
					_isDataSetCurrent = false;
					ReadPickupDataSetUnLocked();
					throw;
				}

				return _pickupDataSet.Copy();
			}
		}

		/// <summary>
		/// This method updates the pickup dataset into the database and refreshes the local pickup cache.
		/// </summary>
		/// <param name="pickupName"></param>
		/// <param name="pickupDataSet"></param>
		/// <returns></returns>
		public DataSet UpdatePickupDataForTable(string pickupName, DataSet pickupDataSet)
		{
			using (SchemaWriterLock writerLock = new SchemaWriterLock(_cacheLock))
			{
				// Resets to an empty set when the cache is stale or changed externally.
				// GetPickupDataForUpdate then reloads just this table under the same, re-entered
				// writer lock.
				if (!(_isDataSetCurrent && !IsSchemaChanged()) || CheckDataExternallyChangedBeforeWrite())
				{
					ResetPickupDataSetUnLocked();
				}

				DataSet pickupDataForUpdate = GetPickupDataForUpdate(pickupName);
				pickupDataForUpdate.Merge(pickupDataSet, false, MissingSchemaAction.Error);
				try
				{
					_dataVersion = WritePickupDataSet(pickupDataForUpdate);
					// The write went to a copy, not to the cache, so the cache is marked stale
					// whether the write succeeds or fails.
					_isDataSetCurrent = false;
				}
				catch
				{
					_isDataSetCurrent = false;
					throw;
				}

				return pickupDataForUpdate.Copy();
			}
		}

		private void CheckAttribute(string tableName, string displayAttributeName, AttributeType attributeType)
		{
			// Compares the attribute's declared value type with the expected type and throws on a
			// mismatch.
			SPSReaderAttribute cReaderAttribute = SPSDataEngineSchemaReader.ClassGetReaderAttribute(tableName, displayAttributeName);
			if (cReaderAttribute.AttributeValueType != attributeType)
			{
				throw new Exception(
					string.Format("Attribute {0} of class {1} is not of type{2}.", tableName, displayAttributeName, attributeType));
			}
		}

		private bool IsSchemaChanged()
		{
			return SPSDataEngine.Instance().BaseSchemaManager.InternalVersion != _schemaVersion;
		}

		public bool IsDataExternallyChanged(out DateTime externalDataVersion)
		{
			// Queries the database on every call. It returns false before the first load, because
			// _dataVersion is still null then.
			externalDataVersion = GetCustomPickupVersionDate();
			if (_dataVersion != null && _dataVersion.Value != externalDataVersion)
			{
				return true;
			}
			return false;
		}

		public bool CheckDataExternallyChangedBeforeWrite(out DateTime externalDataVersion)
		{
			if (IsDataExternallyChanged(out externalDataVersion))
			{
				// _dataVersion is left unchanged here; it is updated later by the timer or by a
				// successful write.
				_isDataSetCurrent = false;

				lock (_eventLock)
				{
					_onDataExternallyChanged?.Invoke();
				}
				return true;
			}
			return false;
		}

		public bool CheckDataExternallyChangedBeforeWrite()
		{
			DateTime externalDataVersion;
			return CheckDataExternallyChangedBeforeWrite(out externalDataVersion);
		}

		private void SyncPickupData(object state)
		{
			// The unlocked check is a cheap early exit; the check inside _syncRoot is the one that
			// decides.
			if (_isSynchronizing || !SPSDataEngine.Instance().IsInitialized)
			{
				return;
			}
			lock (_syncRoot)
			{
				if (_isSynchronizing)
				{
					return;
				}
				_isSynchronizing = true;
				using (new SchemaReaderLock(_cacheLock))
				{
					try
					{
						var dataVersion = _dataVersion;
						if (IsDataExternallyChanged(out var externalDataVersion))
						{
							using (new SchemaWriterLock(_cacheLock))
							{
								// Upgrading the reader lock can briefly release it, so a write on
								// another thread may have changed _dataVersion in between. The
								// snapshot comparison skips the update in that case.
								if (_dataVersion == dataVersion)
								{
									_dataVersion = externalDataVersion;
									_isDataSetCurrent = false;
									_onDataExternallyChanged?.Invoke();
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Errors are logged and not rethrown, so polling continues.
						_log.Error("An error has occurred during pickup synchronization", ex);
					}
					finally
					{
						_isSynchronizing = false;
					}
				}
			}
		}
	}
}
