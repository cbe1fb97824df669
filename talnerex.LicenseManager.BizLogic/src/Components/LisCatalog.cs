/*
 * Links installed software records to LIS software product templates. It creates software from a
 * template, with retries inside a transaction, computes how a software record differs from its
 * template, merges those differences back and writes each merge to the journal. It also keeps the
 * last LIS update date and the current and target product versions in storage, and counts catalog
 * rows for a statistics view. It chooses which installed license key to use for LIS online
 * requests. That choice checks a fixed, ordered list of LIS products against installed licenses
 * and widens the match with subscriptions read from signed XML files in the application's
 * Licensing folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using System.Xml;
using System.Xml.Serialization;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Journal;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Progress;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Components
{
	/// <summary>
	/// The single shared instance is reached through Instance, because the constructor is private.
	/// </summary>
	public class LisCatalog
	{
		/// <summary>
		/// Fallback version text used when the version value is missing; template creation also
		/// applies it to an empty string.
		/// </summary>
		private const string DefaultSoftwareVersion = "Non-specific";
		private LisCatalog()
		{
		}

		/// <summary>
		/// The nested holder creates the one instance when it is first touched, and its explicit
		/// static constructor keeps the runtime from initializing it earlier.
		/// </summary>
		public static LisCatalog Instance
		{
			get { return SingletonProvider.Instance; }
		}

		/// <summary>
		/// Loads the template once, then runs the private overload in a fresh transaction scope per
		/// attempt, for up to three attempts; the first two failures are logged and retried, and
		/// the third is rethrown.
		/// </summary>
		public virtual Guid CreateSoftwareFromTemplate(Guid softwareTemplateObjId, Guid ownership)
        {
            Guid createdSoftwareObjId = Guid.Empty;
            // Get SPSObject of the software template
            SPSObject softwareTemplateObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("LISSoftwareProductType"), softwareTemplateObjId);

            int iCount = 0;
            bool redo = false;

            // redo is set only after a completed scope, so the loop ends either on success or
            // through the rethrow on the third failure.
            while (iCount < 3 && !redo)
            {
                try
                {
                    // create software entry from template data
                    using (SPSTransactionScope s = new SPSTransactionScope())
                    {
                        createdSoftwareObjId = CreateSoftwareFromTemplate(softwareTemplateObj, ownership);
                        // Complete runs before redo is set, so an exception from Complete counts
                        // as a failed attempt and triggers a retry.
                        s.Complete();
                        redo = true;
                    }
                }
                catch (Exception exc)
                {
                    iCount++;
                    if (iCount < 3)
                    {
                        LogHelper.Log.Error(exc.Message, exc);
                    }
                    else
                        throw exc;
                }
            }
            return createdSoftwareObjId;
        }

		/// <summary>
		/// Applies previously computed template differences to one software record inside the
		/// process context's transaction, marks it Merged, saves it and journals which parts
		/// changed.
		/// </summary>
		public virtual void ApplyTemplateChangesToSoftware(SoftwareChanges changes)
		{
			using (ProcessContext context = ProcessManager.Instance.CreateContext("Merge Software with LIS Software Product Template", ProcessHelper.CreateSoftwareFromLisTemplate, changes.SoftwareObjectId))
			{
				SPSObject softwareObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType"), changes.SoftwareObjectId);
				using (SPSTransactionScope scope = context.CreateTransactionScope())
				{
					// Name and version are read before the update, so the debug log shows the
					// values from before the merge.
					string softwareName = ConvertHelper.ParseString(softwareObj["SPSSoftwareClassBase"]["Name"], string.Empty);
					string softwareVersion = ConvertHelper.ParseString(softwareObj["SPSSoftwareClassBase"]["Version"], DefaultSoftwareVersion);

					SoftwareClassBaseHelper.Instance.Update(softwareObj, changes);
					softwareObj["SPSSoftwareClassBase"]["LisState"] = (int)LisState.Merged;
					softwareObj.Update();

					LogHelper.Log.Debug("Software Templates: Software '{0}, ver. {1}' is successfully merged", softwareName, softwareVersion);
					// The journal entry is written before scope.Complete, so an exception here
					// leaves the scope uncompleted.
					LogApplyLisTemplateAction(softwareObj, changes);

					scope.Complete();
				}
			}
		}

		/// <summary>
		/// Builds two comma-separated summaries for the journal. For example, changed attributes
		/// Name and Version with only downgrade changes give "Name,Version" and "Downgrades", and
		/// suite changes as well give "Downgrades,Suite".
		/// </summary>
		private void LogApplyLisTemplateAction(SPSObject softwareObj, SoftwareChanges changes)
		{
			string attributes = string.Empty;
			string relations = string.Empty;
			foreach (string attr in changes.Attributes.Keys)
			{
				attributes += attr + ",";
			}
			if (!string.IsNullOrEmpty(attributes))
			{
				// Drops the trailing comma left by the loop; an empty string is left as it is.
				attributes = attributes.Substring(0, attributes.Length - 1);
			}
			if (changes.DowngradeTo.ChangedItems.Length > 0 || changes.DowngradeFrom.ChangedItems.Length > 0)
			{
				relations = "Downgrades,";
			}
			if (changes.IncludedIntoSuite.ChangedItems.Length > 0 || changes.SuiteIncludes.ChangedItems.Length > 0)
			{
				relations += "Suite,";
			}
			if (!string.IsNullOrEmpty(relations))
			{
				relations = relations.Substring(0, relations.Length - 1);
			}

			JournalEntryParameterCollection journalParams = new JournalEntryParameterCollection();
			journalParams.AddStringParameter("attributes", attributes);
			journalParams.AddStringParameter("relations", relations);

			// Journal entry for the LIS merge action
			DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObj.ID, ActivityAction.LISMerge, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParams);
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual DateTime GetLastUpdateDate()
		{
			DateTime createTime = DateTime.MinValue;
			LisUpdateStorageInfo info = (LisUpdateStorageInfo)StorageHelper.GetInfo(LisUpdateStorageInfo.StorageKey, typeof(LisUpdateStorageInfo));
			if (info != null)
			{
				createTime = info.LisUpdateDate;
			}
			return createTime;
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual int GetCurrentProductVersion()
		{
			// Falls back to 1 when the stored value is missing or cannot be parsed.
			return ConvertHelper.ParseInt(StorageHelper.GetInfoByValue(LisProductVersion.LisCurrentVersionKey), 1);
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual int GetTargetProductVersion()
		{
			return ConvertHelper.ParseInt(StorageHelper.GetInfoByValue(LisProductVersion.LisTargetVersionKey), 1);
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual void SetLastUpdateDate(DateTime updateDate)
		{
			LisUpdateStorageInfo info = new LisUpdateStorageInfo()
			{
				LisUpdateDate = updateDate
			};
			StorageHelper.IncrementInfo(LisUpdateStorageInfo.StorageKey, info);
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual void UpdateLisProductVersion()
		{
			// Example: with current 1 and target 3, both keys are written as 3; when they are
			// already equal, nothing is written.
			int currentVersion = GetCurrentProductVersion();
			int targetVersion = GetTargetProductVersion();

			if (currentVersion != targetVersion)
			{
				// Current is made equal to target before the write, so both keys receive the
				// target value.
				currentVersion = targetVersion;
				SetLisProductVersion(currentVersion, targetVersion);
			}
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual void SetLisProductVersion(int currentVersion, int targetVersion)
		{
			StorageHelper.IncrementInfo(LisProductVersion.LisCurrentVersionKey, currentVersion, typeof(int));
			StorageHelper.IncrementInfo(LisProductVersion.LisTargetVersionKey, targetVersion, typeof(int));
		}

		// If for some LIS product there is at least one suitable certificate, then we consider this LIS update as available.
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public bool IsLisCertificateValid()
		{
			// True when any of the three listed LIS product names has a license.
			return _lisCertificates.Any(cert => SPS.Licensing.Provider.Instance.IsLicensed(cert.Name));
		}

		public bool IsLisCoAuthoringCertificateValid()
		{
			// Only the co-authoring entries are considered.
			return _lisCertificates.Where(cert => cert.IsCoAuthoring).Any(cert => SPS.Licensing.Provider.Instance.IsLicensed(cert.Name));
		}

		// If for some LIS product there is at least one suitable certificate, then we consider this LIS update as available.
		// If there are more than one certificates, the keyId will be taken from the product with the highest order and with the highest "CreationDate" value
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public string GetLisCertificateId()
		{
			// Sorts ascending by Order, so the entry with Order 1 is checked first and the first
			// licensed entry wins.
			var supportedLisProducts = _lisCertificates.OrderBy(cert => cert.Order);
			var certificate = supportedLisProducts.FirstOrDefault(cert => SPS.Licensing.Provider.Instance.IsLicensed(cert.Name));
			if (certificate == null)
			{
				return string.Empty;
			}

			List<SPS.Licensing.Certificate> relevantLicenses = new List<SPS.Licensing.Certificate>();
			// Includes subscriptions that contain the LIS product directly or through other
			// subscriptions.
			var subscriptionsForRequest = GetSubscriptionsWithLisUpdateIncluded(certificate.Name);

			// Collects every installed license whose product is the chosen LIS product or one of
			// those subscriptions.
			foreach (SPS.Licensing.Certificate license in SPS.Licensing.Provider.Instance)
			{
				if (license.Product == certificate.Name || subscriptionsForRequest.Any(s => s == license.Product))
				{
					relevantLicenses.Add(license);
				}
			}

			// Several matches are allowed, but a warning lists all of their keys.
			if (relevantLicenses.Count > 1)
			{
				LogHelper.WriteLog(
					"Found more than one " + certificate.Name + " LIS certificate (" +
					relevantLicenses.Select(c => c.LicenseKey).Aggregate((i, j) => i + "," + j) +
						"). Please review your LIS certificates.", LogType.WARNING);
			}

			// Among the matches, the license with the newest CreationDate supplies the key.
			string certificateKey = relevantLicenses.OrderByDescending(c => c.CreationDate).FirstOrDefault().LicenseKey;
			LogHelper.WriteLog(
				"LIS Online Update. " + certificateKey + " (" + certificate.Name +
				") certificate is used to request LIS data.", LogType.INFO);
			return certificateKey;
		}

		/// <summary>
		/// Returns subscription names whose product lists lead to the given LIS product.
		/// </summary>
		private IEnumerable<string> GetSubscriptionsWithLisUpdateIncluded(string lisProduct)
		{
			var subscriptionProducts = GetSubscriptionProducts();
			var subscriptions = new List<string>();

			LoadSubscriptionsWithLisUpdateIncluded(lisProduct, subscriptionProducts, subscriptions);

			return subscriptions;
		}

		/// <summary>
		/// Walks the map depth first. Example: if subscription S1 lists product P and S2 lists S1,
		/// a search for P adds S1, then recurses and adds S2.
		/// </summary>
		private void LoadSubscriptionsWithLisUpdateIncluded(string lisProduct, Dictionary<string, HashSet<string>> subscriptionProducts, List<string> subscriptions)
		{
			foreach (var subscription in subscriptionProducts.Keys)
			{
				if (subscriptionProducts[subscription].Any(p => p == lisProduct))
				{
					subscriptions.Add(subscription);
					LoadSubscriptionsWithLisUpdateIncluded(subscription, subscriptionProducts, subscriptions);
				}
			}
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public ProcessStatistics GetLisStatistics()
		{
			// Counts are formatted with group separators in the current thread culture; for
			// example, 12345 becomes "12,345" under en-US.
			CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			string numberFormat = "#,##0";
			MultilingualProcessStatistics statistics = new MultilingualProcessStatistics();

			MultilingualProcessItemCollection items = statistics.Details;

			DateTime updateDate = GetLastUpdateDate();

			// Shows an empty value when no update date has been stored.
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsLastUpdate"), updateDate != DateTime.MinValue ? updateDate.ToShortDateString() : string.Empty));
			// ISNULL makes rows with a null obsolete flag count as current; ParseInt turns a null
			// result into 0.
			object res = DataLayerHelper.GetValue("LISApplicationMatchEntryClassBase", "Count(*) as result", "ISNULL(obsolete, 0) = 0");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsFingerprintsTemplates"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Counts applications classified through an LIS match entry that have no GlobalApp
			// link.
			res = DataLayerHelper.GetValue("SPSApplicationClassBase app \r\n\t\t\t\t\tinner join LISApplicationMatchEntryClassBase lis on lis.id = app.classifiedusing", "Count(*) as result", "GlobalApp is NULL");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsFingerprintsClassfication"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Counts applications flagged as sent to support, again limited to those without a
			// GlobalApp link.
			res = DataLayerHelper.GetValue("SPSApplicationClassBase app", "Count(*) as result", "ISNULL(app.SentToSupport,0) = 1 AND GlobalApp is NULL");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsFingerprintsUploads"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			res = DataLayerHelper.GetValue("LISLicenseCatalogItemClassBase", "Count(*) as result", "isnull(obsolete,0) = 0");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsCatalogItemTemplates"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Rows whose PID matches the LIKE pattern 'IGN_%' are left out of the template count.
			res = DataLayerHelper.GetValue("LISSoftwareProductClassBase", "Count(*) as result", "ISNULL(obsolete, 0) = 0 and PID NOT like 'IGN_%'");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsSoftwareProductsTemplates"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Counts downgrade relation rows in which either end points to a non-obsolete LIS
			// product.
			res = DataLayerHelper.GetValue("[SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase0] dg", "Count(dg.ID) as result", "EXISTS (SELECT '' FROM LISSoftwareProductClassBase lis WHERE (dg.[licensesvalidfor] = lis.id or dg.[licensesvalidfrom] = lis.id) AND isnull(lis.obsolete,0)=0)");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsSoftwareProductDowngrades"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Counts suite relation rows in which either end points to a non-obsolete LIS product.
			res = DataLayerHelper.GetValue("[SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase] suite", "Count(suite.ID) as result", "EXISTS (SELECT '' FROM LISSoftwareProductClassBase lis WHERE (suite.[IncludedIntoSuite] = lis.id or suite.[SuiteSoftware] = lis.id) AND isnull(lis.obsolete,0)=0)");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsSoftwareProductSuites"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Only license models that carry a SourceID are counted, and suppliers are counted the
			// same way.
			res = DataLayerHelper.GetValue("LCMLicenseModelClassBase", "Count(*) as result", "SourceID IS NOT NULL and ISNULL(Obsolete,0) = 0");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsLicenseModels"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			res = DataLayerHelper.GetValue("SPSSupplierClassBase", "Count(*) as result", "SourceID is not null and ISNULL(Obsolete,0) = 0");
			items.Add(new MultilingualProcessItem(new ResourceString(typeof(LisCatalog), "LISStatisticsPublishers"), ConvertHelper.ParseInt(res, 0).ToString(numberFormat, culture)));

			// Resolves the resource-string labels before returning.
			return statistics.Localize();
		}

		/// <summary>
		/// Writes LisState directly with an update command filtered by object ID, without loading
		/// the object.
		/// </summary>
		public void SetLisState(Guid softwareObjId, LisState state)
		{
			UpdateQueryCommand command = new UpdateQueryCommand(DataSchemaHelper.SPSSoftwareClassBaseId, "LisState", string.Format("{0} AS LisState", (int)state), string.Format("[Expression-ObjectID] = '{0}'", softwareObjId));
			DataLayerHelper.ExecuteCommand(command);
		}

		/// <summary>
		/// Builds a new software object from the template's class-base row and saves it inside the
		/// caller's transaction scope.
		/// </summary>
		private Guid CreateSoftwareFromTemplate(SPSObject softwareTemplateObj, Guid ownership)
		{
			// Create software entry from template data
			DataRow templateRow = softwareTemplateObj["LISSoftwareProductClassBase"];

			string softwareName = ConvertHelper.ParseString(templateRow["Name"], string.Empty);

			string swVersion = ConvertHelper.ParseString(templateRow["Version"], DefaultSoftwareVersion);
			// ParseString's default does not cover an empty string, so this line maps "" to the
			// fallback as well.
			swVersion = swVersion.Length > 0 ? swVersion : DefaultSoftwareVersion;

			// A sequential GUID is used as the new object's ID.
			Guid swObjectId = SequentialGuid.NewSqlGuid();

			SPSObject softwareObj = ObjectRequest.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType"), swObjectId);

			// The template ID is stored on the software, and both approval flags start as false.
			softwareObj["SPSSoftwareClassBase"]["Template"] = ConvertHelper.ParseGuid(templateRow["ID"]);
			softwareObj["SPSSoftwareClassBase"]["ToLicense"] = false;
			softwareObj["SPSSoftwareClassBase"]["AutomaticApproval"] = false;

			// These values are applied together by UpdateAttributes below, after the tenant link
			// is set.
			NameValueCollection values = new NameValueCollection();
			values.Add("Name", templateRow["Name"]);
			values.Add("Version", swVersion);
			values.Add("Manufacturer", templateRow["Publisher"]);
			values.Add("ProductFamily", templateRow["ProductFamily"]);

			values.Add("LicenseModel", templateRow["LicenseModel"]);
			// ProductGroup falls back to 0 when the template value cannot be parsed.
			values.Add("ProductGroup", ConvertHelper.ParseInt(templateRow["ProductGroup"], 0));

			// A tenant-owned copy requires an existing global software record built from the same
			// template; the first match is linked and the OU is set. Without one, the method
			// throws, and the public overload counts that as a failed attempt.
			if (ownership != LicenseTransfer.GlobalOrgUnitID)
			{
				var globalSoftwareDataAdapter = new FragmentRequestBase(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"), ColumnSelectOption.ForSelect, "ID");
				globalSoftwareDataAdapter.Where = string.Format("GlobalSoftware is null And Template = '{0}'", templateRow["ID"]);
				globalSoftwareDataAdapter.Load();
				if (globalSoftwareDataAdapter.DataSet.Tables[0].Rows.Count > 0)
				{
					softwareObj["SPSSoftwareClassBase"]["GlobalSoftware"] = globalSoftwareDataAdapter.DataSet.Tables[0].Rows[0]["ID"];
					softwareObj["SpsCommonClassBase"]["OU"] = ownership;
				}
				else
				{
					throw new InvalidOperationException(String.Format("Global software is missing for software with template '{0}' and tenant '{1}'", softwareTemplateObj.ObjectID, ownership));
				}
			}

			SoftwareClassBaseHelper.Instance.Attributes.UpdateAttributes(softwareObj, values);
			// A freshly created record starts as UpToDate because it matches its template.
			softwareObj["SPSSoftwareClassBase"]["LisState"] = (int)LisState.UpToDate;

			softwareObj.Update();

			LogHelper.Log.Debug("Software Templates: Software '{0}'  '{0}, ver. {1}' is successfully created", softwareName, swVersion);
			return (Guid)softwareObj["SPSSoftwareClassBase"]["ID"];
		}

		/// <summary>
		/// Loads both objects by ID and delegates to the SPSObject overload.
		/// </summary>
		public SoftwareChanges GetDifferencesFromTemplate(Guid softwareObjId, Guid softwareTemplateObjId, bool forceSync = false)
		{
			SPSObject softwareObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType"), softwareObjId);
			SPSObject softwareTemplateObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("LISSoftwareProductType"), softwareTemplateObjId);

			return GetDifferencesFromTemplate(softwareObj, softwareTemplateObj, forceSync);
		}

		/// <summary>
		/// Loads both objects by ID and returns only the multi-fragment differences.
		/// </summary>
		public MultiFragmentChanges GetDifferencesFromTemplateForFragments(Guid softwareObjId, Guid softwareTemplateObjId)
		{
			SPSObject softwareObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType"), softwareObjId);
			SPSObject softwareTemplateObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("LISSoftwareProductType"), softwareTemplateObjId);

			return SoftwareClassBaseHelper.Instance.GetDifferencesFromTemplateForMultiFragments(softwareObj, softwareTemplateObj);
		}

        public MultiFragmentChanges PrepareDifferenesFromTemplateForMultiFragments(string fragmentClassName, Guid[] fragmentIds)
        {
            return SoftwareClassBaseHelper.Instance.PrepareDifferenesFromTemplateForMultiFragments(fragmentClassName, fragmentIds);
        }

		/// <summary>
		/// Collects per-relation, attribute and multi-fragment differences into one
		/// SoftwareChanges. Only the four relation comparisons receive forceSync, and the result is
		/// what ApplyTemplateChangesToSoftware consumes.
		/// </summary>
		public SoftwareChanges GetDifferencesFromTemplate(SPSObject software, SPSObject softwareTemplate, bool forceSync = false)
		{
			SoftwareChanges changes = new SoftwareChanges();
			changes.DowngradeFrom = SoftwareClassBaseHelper.Instance.Relations.DowngradeFromRelation.GetDifferencesFromTemplate(software, softwareTemplate, forceSync);
			changes.DowngradeTo = SoftwareClassBaseHelper.Instance.Relations.DowngradeToRelation.GetDifferencesFromTemplate(software, softwareTemplate, forceSync);
			changes.IncludedIntoSuite = SoftwareClassBaseHelper.Instance.Relations.IncludedIntoSuiteRelation.GetDifferencesFromTemplate(software, softwareTemplate, forceSync);
			changes.SuiteIncludes = SoftwareClassBaseHelper.Instance.Relations.SuiteIncludesRelation.GetDifferencesFromTemplate(software, softwareTemplate, forceSync);
			changes.Attributes = SoftwareClassBaseHelper.Instance.Attributes.GetDifferencesFromTemplate(software, softwareTemplate);
			changes.MultiFragmentChangesForInsert = SoftwareClassBaseHelper.Instance.GetDifferencesFromTemplateForMultiFragments(software, softwareTemplate);
			return changes;
		}

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public class LisUpdateStorageInfo : StorageInfo
		{
			public static readonly string StorageKey = "LisUpdateStorage";
			public DateTime LisUpdateDate { get; set; }

			/// <summary>
			/// Empty override: nothing is carried over from the previous stored info.
			/// </summary>
			public override void Increment(StorageInfo lastInfo)
			{

			}
		}

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public class LisProductVersion : StorageInfo
		{
			public static readonly string LisCurrentVersionKey = "LisCurrentProductVersion";
			public static readonly string LisTargetVersionKey = "LisTargetProductVersion";
			public int LisCurrentProductVersion { get; set; }
			public int LisTargetProductVersion { get; set; }

			public override void Increment(StorageInfo lastInfo)
			{

			}
		}

		/// <summary>
		/// Fixed list of LIS products whose licenses enable updates; Order sets the lookup order in
		/// GetLisCertificateId.
		/// </summary>
		private readonly CertificateEntry[] _lisCertificates = new[]
		{
			new CertificateEntry { Name = "m42LicenseIntelligenceService", Order = 1, IsCoAuthoring = false },
			new CertificateEntry { Name = "m42ComplianceMasterData", Order = 2, IsCoAuthoring = false},
			new CertificateEntry { Name = "M42CoAuthoringLIS", Order = 3, IsCoAuthoring = true},
		};

		private class CertificateEntry
		{
			public string Name { get; set; }

			public int Order { get; set; }

			public bool IsCoAuthoring { get; set; }
		}

		private class SingletonProvider
		{
			static SingletonProvider()
			{
			}

			internal static readonly LisCatalog Instance = new LisCatalog();
		}

		/// <summary>
		/// Maps each subscription name to the product names it contains, taken from every *.xml
		/// file in the Licensing folder under the application base path. The map is empty when the
		/// folder does not exist.
		/// </summary>
		private Dictionary<string, HashSet<string>> GetSubscriptionProducts()
		{
			var subscriptions = new Dictionary<string, HashSet<string>>();
			var subscriptionsDirectoryPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(SPS.Config.Provider.Instance.ApplicationBasePath, "Licensing"));
			
			if (System.IO.Directory.Exists(subscriptionsDirectoryPath))
			{
				foreach (var license in System.IO.Directory.GetFiles(subscriptionsDirectoryPath, "*.xml"))
				{
					LoadSubscriptionFile(license, subscriptions);
				}
			}

			return subscriptions;
		}

		/// <summary>
		/// Deserializes one subscription file after its signature header is stripped. Files that
		/// name the same subscription merge into one set, and a missing name becomes the empty key.
		/// </summary>
		private void LoadSubscriptionFile(string filePath, Dictionary<string, HashSet<string>> subscriptions)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(SubscriptionItemList));
			string content = GetSubscriptionData(filePath);

			using (var reader = new System.IO.StringReader(content))
			using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
			{
				var list = (SubscriptionItemList)serializer.Deserialize(xmlReader);

				var subscriptionKey = list.Subscription?.Trim() ?? string.Empty;

				if (!subscriptions.ContainsKey(subscriptionKey))
				{
					subscriptions[subscriptionKey] = new HashSet<string>();
				}
				var subscription = subscriptions[subscriptionKey];

				foreach (var product in list.Products)
				{
					subscription.Add(product.Name);
				}
			}
		}

		/// <summary>
		/// Returns the XML after the first " --&gt;" marker. For example, "&lt;!-- sig
		/// --&gt;\r\n&lt;List/&gt;" yields "&lt;List/&gt;", and a file without the marker raises
		/// FileNotSignedException.
		/// </summary>
		private string GetSubscriptionData(string fileName)
		{
			string content = null;
			// read all lines of file
			using (var streamReader = new System.IO.StreamReader(fileName))
			{
				content = streamReader.ReadToEnd();
			}

			int footerIndex = content.IndexOf(" -->");
			if (footerIndex == -1)
			{
				throw new FileNotSignedException();
			}

			// Adding 4 skips the marker itself, and TrimStart removes the whitespace that follows
			// it.
			return content.Substring(footerIndex + 4).TrimStart(new[] { ' ', '\n', '\r', '\t' });
		}
	}
}
