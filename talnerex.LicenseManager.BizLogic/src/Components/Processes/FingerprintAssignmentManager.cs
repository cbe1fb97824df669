/*
 * Classifies imported application fingerprints in bulk and writes each outcome back to the
 * application records. One shared instance runs the work under a named mutex in the Global
 * namespace, so processes that open the same name wait for each other. A run creates or empties
 * the ClassifyPreparedData work table and bulk-loads into it the match results returned by
 * FingerprintAssignment. Then, inside one transaction scope, it copies those results onto
 * SPSApplicationClassBase, sets each fingerprint's state and reason, and journals each new link to
 * a software object. The work table is the state these steps share, so filling must come before
 * the updates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.DataLayer.Common.SqlServer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public class FingerprintAssignmentManager : BusinessProcessContainer
    {
        /// <summary>
        /// Static so that the interpolated SQL fields below, which are built per instance, can
        /// embed it; the same name is used by every statement, the bulk copy and the count query.
        /// </summary>
        private static readonly string StorageTableName = "ClassifyPreparedData";
        /// <summary>
        /// CI_AI makes the comparisons that use it ignore case and accents, so for example 'N/a'
        /// matches the listed 'N/A'.
        /// </summary>
        private static readonly string CompareCollation = "SQL_Latin1_General_CP1_CI_AI";

        /// <summary>
        /// Creates the table only when OBJECT_ID finds none, then truncates it in both cases, so
        /// each run starts with no rows left from the previous run. Its ten columns must stay in
        /// step with the DataTable and the column mappings in FillRefinedStorage.
        /// </summary>
        private readonly string PrepareStorageSQL = $@"
IF OBJECT_ID('{StorageTableName}') IS NULL
BEGIN
CREATE TABLE [dbo].{StorageTableName}(
	[AppID] [uniqueidentifier] NOT NULL,
	[MatchID] [uniqueidentifier] NULL,
	[Version] [nvarchar](200) NULL,
	[Publisher] [nvarchar](400) NULL,
	[SoftwareID] [uniqueidentifier] NULL,
	[SoftwareObjID] [uniqueidentifier] NULL,
	[SoftwareTemplateID] [uniqueidentifier] NULL,
	[SoftwareTemplatePID] [nvarchar](100) NULL,
	[ClassificationResult] [int] NULL,
	[ClassifiedUsing] [uniqueidentifier] NULL
)
END

TRUNCATE TABLE {StorageTableName}";

        /// <summary>
        /// Composite format string: {0} adds a filter to the application cursor, {1} names the
        /// target table, and {2} to {4} add filters on the match entries. ISNULL makes a state row
        /// holding NULL count as state 130 and reason 305, so it passes the filter.
        /// ClassificationResult is 0 to 3 for IgnoreReason 0, 301, 302 or 303 when a software
        /// object exists, and 4 otherwise. Any other brace in this text would make string.Format
        /// throw.
        /// </summary>
        private readonly string FillStorageSQL = @"
DECLARE @pattern NVARCHAR(100);
SET @pattern='[^\u0009\u000A\u000D\u0020-\uD7FF\uE000-\uFFFD]';

DECLARE @id UNIQUEIDENTIFIER
DECLARE @name NVARCHAR(400)
DECLARE @publisher NVARCHAR(200)
DECLARE @version NVARCHAR(100)

DECLARE AppInfo_Cursor CURSOR FOR
SELECT
	App.ID, 
	App.Name,
	App.Manufacturer AS Publisher,
	App.Version
FROM SPSApplicationClassBase App with (nolock)
INNER JOIN SpsCommonClassBase Com with (nolock) ON Com.[Expression-ObjectID] = App.[Expression-ObjectID]
INNER JOIN SPSApplicationClassState AppSt with (nolock) ON AppSt.[Expression-ObjectID] = App.[Expression-ObjectID]
INNER JOIN SPSApplicationPickupDetectionType Det with (nolock) ON Det.Value = App.DetectionType
WHERE ISNULL(Det.RelevantForLicensing, 1) = 1 
AND ISNULL(AppSt.State, 130) = 130		-- Imported
AND ISNULL(AppSt.Reason, 305) <> 307	-- New, NoAutoAssignment 
AND App.Name IS NOT NULL AND App.Language >= 0{0}

OPEN AppInfo_Cursor

FETCH NEXT FROM AppInfo_Cursor INTO @id, @name, @publisher, @version
  
WHILE @@FETCH_STATUS = 0  
 
BEGIN  
	INSERT INTO {1}
	SELECT 
		@id,
		AppMatLis.ID AS MatchID,				
		AppMatLis.Version, 
		AppMatLis.Publisher,
		Swp.ID AS SoftwareID,
		Swp.[Expression-ObjectID] AS SoftwareObjID,
		SwpLis.ID AS SoftwareTemplateID,						
		SwpLis.PID as SoftwareTemplatePID, 
		CASE
			WHEN ISNULL(AppMatLis.IgnoreReason, 0) = 0 AND Swp.ID IS NOT NULL THEN 0	-- Assigned
			WHEN ISNULL(AppMatLis.IgnoreReason, 0) = 301 AND Swp.ID IS NOT NULL THEN 1	-- IgnoredUnknown
			WHEN ISNULL(AppMatLis.IgnoreReason, 0) = 302 AND Swp.ID IS NOT NULL THEN 2	-- IgnoredNotWanted
			WHEN ISNULL(AppMatLis.IgnoreReason, 0) = 303 AND Swp.ID IS NOT NULL THEN 3	-- IgnoredIrrelevant
			ELSE 4
		END AS ClassificationResult,	
		IIF(AppMatLis.IgnoreReason <> 0, AppMatLis.ID, NULL) AS ClassifiedUsing	
	FROM LISApplicationMatchEntryClassBase AppMatLis with (nolock)
	INNER JOIN LISSoftwareProductClassBase SwpLis with (nolock) ON SwpLis.ID = AppMatLis.SoftwareTemplate
	INNER JOIN SPSSoftwareClassBase Swp with (nolock) ON Swp.Template = SwpLis.ID
	--LEFT OUTER JOIN SPSCommonClassBase Com with (nolock) ON Com.[Expression-ObjectID] = Swp.[Expression-ObjectID]
	WHERE AppMatLis.Obsolete <> 1 AND SwpLis.Obsolete <> 1 AND @name = AppMatLis.Name
	AND (@name LIKE AppMatLis.Name OR @name LIKE Replace(AppMatLis.Name, '[', '[[]')){2}{3}{4}

 	FETCH NEXT FROM AppInfo_Cursor INTO @id, @name, @publisher, @version
END

CLOSE AppInfo_Cursor

DEALLOCATE AppInfo_Cursor";

        /// <summary>
        /// {0} is the application's variable, {1} the collation and {2} the match entry column. A
        /// value passes if it is a listed placeholder word or empty, if it is NULL (NULL inside IN
        /// never matches, but LTRIM(RTRIM(NULL)) IS NULL does), or if it matches the entry's column
        /// as a LIKE pattern, e.g. '12.0.1' against '12.%'.
        /// </summary>
        private readonly string FillStorageCompareNullOrEqualConditionSQL =
            " AND ({0} COLLATE {1} IN (NULL, '', 'NULL', 'unknown', 'unbekannt', 'N/A') OR LTRIM(RTRIM({0})) IS NULL OR {0} LIKE AppMatLis.{2} COLLATE {1})";

        /// <summary>
        /// {0} receives the ownership GUID, which limits the cursor to applications whose OU is a
        /// child of that owner.
        /// </summary>
        private readonly string FillStorageMultitenancyUnassignedConditionSQL =
            " AND Com.OU IN (SELECT [Child] FROM [Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] WHERE [Parent] = '{0}')";

        private readonly string FillStorageMultitenancyMatchEntryConditionSQL =
            " AND (SwpLis.ID IS NULL OR Com.OU = AppInfo.OU)";

        /// <summary>
        /// Keeps one row per AppID. Rows are ranked by ClassificationResult descending, so if an
        /// application has rows with results 0, 2 and 4, only the row with 4 survives; ties are
        /// ranked in no fixed order.
        /// </summary>
        private readonly string MatchEntriesSQL = $@"
WITH MatchedEntriesByPriorities AS
(
SELECT ClassificationResult, ROW_NUMBER() OVER(PARTITION BY AppId ORDER BY ClassificationResult DESC) AS Number
FROM {StorageTableName})

DELETE FROM MatchedEntriesByPriorities WHERE Number > 1";

        /// <summary>
        /// For ignored results (1 to 3), only ClassifiedUsing is set; ReportAs and SentToSupport
        /// keep their values.
        /// </summary>
        private readonly string AssignedIgnoredSQL = $@"
UPDATE SPSApplicationClassBase
SET SPSApplicationClassBase.ClassifiedUsing = PD.MatchID
FROM SPSApplicationClassBase App
INNER JOIN {StorageTableName} PD ON PD.AppID = App.ID
WHERE PD.ClassificationResult BETWEEN 1 AND 3";

        /// <summary>
        /// For result 0, the application reports as the matched software and SentToSupport is
        /// reset. A NULL ClassifiedUsing makes the comparison unknown, so that row is left
        /// unchanged.
        /// </summary>
        private readonly string AssignedClassifiedSQL = $@"
UPDATE SPSApplicationClassBase
SET SPSApplicationClassBase.ClassifiedUsing = PD.MatchID, SPSApplicationClassBase.ReportAs = PD.SoftwareID, SPSApplicationClassBase.SentToSupport = 0
FROM SPSApplicationClassBase App
INNER JOIN {StorageTableName} PD ON PD.AppID = App.ID 
WHERE PD.ClassificationResult = 0 AND PD.ClassifiedUsing > CAST(CAST(0 AS BINARY) AS UNIQUEIDENTIFIER)";

        /// <summary>
        /// Maps each result to a state and a reason: result 2 gives 132 with 302, and result 4 or
        /// any unlisted value gives 130 with 307. Applications without a work table row or without
        /// a state row are not touched.
        /// </summary>
        private readonly string SetClassificationSQL = $@"
WITH Info AS
(SELECT 
	[Expression-ObjectID], 	
	CASE
		WHEN CD.ClassificationResult = 0 THEN 131				-- Assigned
		WHEN CD.ClassificationResult BETWEEN 1 AND 3 THEN 132	-- Ignored
		ELSE 130												-- Imported
	END AS ClassificationState,
	CASE
		WHEN CD.ClassificationResult = 0 THEN 304	-- Assigned
		WHEN CD.ClassificationResult = 1 THEN 301	-- IgnoredUnknown
		WHEN CD.ClassificationResult = 2 THEN 302	-- IgnoredNotWanted
		WHEN CD.ClassificationResult = 3 THEN 303	-- IgnoredIrrelevant
		ELSE 307									-- NoAutoAssignment
	END AS ClassificationReason
 FROM SPSApplicationClassBase CB
INNER JOIN {StorageTableName} CD ON CB.ID = CD.AppID)

UPDATE SPSApplicationClassState
SET SPSApplicationClassState.State = Info.ClassificationState, SPSApplicationClassState.Reason = Info.ClassificationReason
FROM SPSApplicationClassState CS
INNER JOIN Info ON Info.[Expression-ObjectID] = CS.[Expression-ObjectID]";

        /// <summary>
        /// Only rows with a real installation and a real software object get a journal entry, and
        /// only those linked as Assigned (0); ignored rows carry a SoftwareObjID too.
        /// </summary>
        private readonly string GetClassificationData =
            $@"SELECT AppID, SoftwareObjID FROM {StorageTableName}
WHERE AppID IS NOT NULL AND AppID > CAST(CAST(0 AS BINARY) AS UNIQUEIDENTIFIER) 
AND SoftwareObjID IS NOT NULL AND SoftwareObjID > CAST(CAST(0 AS BINARY) AS UNIQUEIDENTIFIER)
AND ClassificationResult = 0";

        private readonly string GetCountSqlCommand = $"SELECT count(*) AS Count FROM {StorageTableName}";

        /// <summary>
        /// The nested class's static field is created on first use of Instance, and the runtime
        /// runs that initializer once; with the private constructor, this gives a single instance.
        /// </summary>
        private static class SingletonProvider
        {
            internal static readonly FingerprintAssignmentManager Instance = new FingerprintAssignmentManager();
        }

        private FingerprintAssignmentManager()
        {
        }

        public static FingerprintAssignmentManager Instance => SingletonProvider.Instance;

        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide namespace, so runs in other
        /// sessions and processes share this lock.
        /// </summary>
        protected string AssignmentLockName => "Global\\83151F0C-D70C-4079-92CB-41373D2DBF7E";

        private bool IsMultitenancy => MultiTenancyManager.Instance.IsCompanyCodeUsed;

        /// <summary>
        /// Runs under the same mutex as the owner overload and with no owner filter.
        /// </summary>
        protected override void ExecuteProcess()
        {
            ExecuteProcess(Guid.Empty);
        }

        /// <summary>
        /// A Mutex can only be released by the thread that owns it, so the whole processing runs
        /// synchronously on the calling thread between acquire and release.
        /// </summary>
        public void ExecuteProcess(Guid ownership)
        {
            using (var mutex = new Mutex(false, AssignmentLockName))
            {
                LogHelper.WriteLog("Activating Fingerprint Assignment processing...", LogType.INFO);
                // Placed outside the try, so an exception while acquiring never reaches
                // ReleaseMutex, which would throw on a mutex this thread does not own.
                TryEnterMutex(mutex, -1);
                try
                {
                    ProcessUnClassifiedFingerprints(ownership);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Storage is prepared and filled before the transaction scope opens; only the update and
        /// journal steps run inside it. If one of them throws, Complete is skipped, and the work
        /// table keeps its rows until the next run truncates it.
        /// </summary>
        private void ProcessUnClassifiedFingerprints(Guid ownership)
        {
            // Must come first: it creates the table the bulk copy writes to.
            PrepareStorage();
            FillRefinedStorage(ownership);
            using (var scope = new SPSTransactionScope())
            {
                AssignedIgnored();
                AssignedClassified();
                SetClassification();
                AddJournals();
                scope.Complete();
            }
        }

        private void PrepareStorage()
        {
            RunDbCommand(PrepareStorageSQL);
        }

        private void FillRefinedStorage(Guid ownership)
        {
            // Each returned item becomes one work table row; an empty result leaves the table
            // empty, and the later updates then change nothing.
            var classifyInfos = FingerprintAssignment.Instance.BatchProcessUnclassifiedFingerprints();

            var table = new DataTable();

            table.Columns.Add(new DataColumn("AppID", typeof(Guid)));
            table.Columns.Add(new DataColumn("MatchID", typeof(Guid)));
            table.Columns.Add(new DataColumn("Version", typeof(string)));
            table.Columns.Add(new DataColumn("Publisher", typeof(string)));
            table.Columns.Add(new DataColumn("SoftwareID", typeof(Guid)));
            table.Columns.Add(new DataColumn("SoftwareObjID", typeof(Guid)));
            table.Columns.Add(new DataColumn("SoftwareTemplateID", typeof(Guid)));
            table.Columns.Add(new DataColumn("SoftwareTemplatePID", typeof(string)));
            table.Columns.Add(new DataColumn("ClassificationResult", typeof(int)));
            table.Columns.Add(new DataColumn("ClassifiedUsing", typeof(Guid)));

            foreach (var classifyInfo in classifyInfos)
            {
                var row = table.NewRow();

                row["AppID"] = classifyInfo.AppID;
                row["MatchID"] = classifyInfo.MatchID;
                row["Version"] = classifyInfo.Version;
                row["Publisher"] = classifyInfo.Publisher;
                row["SoftwareID"] = classifyInfo.SoftwareID;
                row["SoftwareObjID"] = classifyInfo.SoftwareObjID;
                row["SoftwareTemplateID"] = classifyInfo.SoftwareTemplateID;
                row["SoftwareTemplatePID"] = classifyInfo.SoftwareTemplatePID;
                row["ClassificationResult"] = classifyInfo.ClassificationResult;
                row["ClassifiedUsing"] = classifyInfo.ClassifiedUsing;

                table.Rows.Add(row);
            }
            
            // The bulk copy uses its own connection; the using block closes it before the
            // transaction scope begins.
            var connectionString = SPSDataEngine.Instance().ConnectionString;
            using (var connection = ExternalDataProvider.NewConnection(connectionString, false))
            {
                connection.Open();
                // Source and destination column names; both sides must name existing columns.
                var columnMappings = new List<(string sourceColumn, string destinationColumn)>
                {
                    ("AppID", "AppID"),
                    ("MatchID", "MatchID"),
                    ("Version", "Version"),
                    ("Publisher", "Publisher"),
                    ("SoftwareID", "SoftwareID"),
                    ("SoftwareObjID", "SoftwareObjID"),
                    ("SoftwareTemplateID", "SoftwareTemplateID"),
                    ("SoftwareTemplatePID", "SoftwareTemplatePID"),
                    ("ClassificationResult", "ClassificationResult"),
                    ("ClassifiedUsing", "ClassifiedUsing")
                };

                var bulkCopy = new BulkCopy();
                bulkCopy.Run(
                    connection, 
                    "dbo", 
                    StorageTableName, 
                    table, 
                    default, 
                    columnMappings,
                    300);
            }

            WriteLogStatistic("Fill Refined Storage");
        }

        /// <summary>
        /// Worked case: with multitenancy on and an owner given, {0} gets the owner's OU filter and
        /// {2} the match entry filter; otherwise both are empty strings. The version and publisher
        /// filters in {3} and {4} are added in both cases.
        /// </summary>
        private void FillStorage(Guid ownership)
        {
            var unassignedMultitenancyCondition = string.Format(FillStorageMultitenancyUnassignedConditionSQL, ownership);
            var fillStorageVersionCondition = string.Format(FillStorageCompareNullOrEqualConditionSQL, "@version", CompareCollation, "Version");
            var fillStoragePublisherCondition = string.Format(FillStorageCompareNullOrEqualConditionSQL, "@publisher", CompareCollation, "Publisher");

            var fillQuery = IsMultitenancy && ownership != Guid.Empty ? 
                string.Format(FillStorageSQL, unassignedMultitenancyCondition, StorageTableName, FillStorageMultitenancyMatchEntryConditionSQL, fillStorageVersionCondition, fillStoragePublisherCondition) :
                string.Format(FillStorageSQL, string.Empty, StorageTableName, string.Empty, fillStorageVersionCondition, fillStoragePublisherCondition);
            RunDbCommand(fillQuery);
            WriteLogStatistic("Roughly matches were found");
        }

        private void RefineMatchEntries()
        {
            RunDbCommand(MatchEntriesSQL);
            WriteLogStatistic("Refinement matches left");
        }

        private void AssignedIgnored()
        {
            RunDbCommand(AssignedIgnoredSQL);
            WriteLogStatistic("Assigned ignored matches", "ClassificationResult BETWEEN 1 AND 3");
        }

        private void AssignedClassified()
        {
            RunDbCommand(AssignedClassifiedSQL);
            WriteLogStatistic("Assigned classified matches", "ClassificationResult = 0");
        }

        private void SetClassification()
        {
            RunDbCommand(SetClassificationSQL);
        }

        /// <summary>
        /// Logs the full SQL at debug level, then runs it as one command text with no parameters.
        /// </summary>
        private void RunDbCommand(string querySQL)
        {
            WriteLog(querySQL);
            var command = new DirectDbCommand(querySQL);
            DataLayerHelper.ExecuteCommand(command);
        }

        private void WriteLog(string msg)
        {
            LogHelper.WriteLog(msg, LogType.DEBUG);
        }

        /// <summary>
        /// The count query runs only when info logging is on, which saves the round trip otherwise;
        /// where is raw SQL.
        /// </summary>
        private void WriteLogStatistic(string msg, string where = null)
        {
            if (LogHelper.IsInfoEnabled())
            {
                LogHelper.WriteLog($"{msg} - {GetCount(where)}", LogType.INFO);
            }
        }

        /// <summary>
        /// Adds one journal entry per row on the software object, naming the linked fingerprint,
        /// under the current interactive user. It runs inside the transaction scope of
        /// ProcessUnClassifiedFingerprints.
        /// </summary>
        private void AddJournals()
        {
            var dataRows = GetAssignedData();
            foreach (DataRow dataRow in dataRows)
            {
                var appId = ConvertHelper.ParseGuid(dataRow["AppID"], Guid.Empty);
                var softwareObjId = ConvertHelper.ParseGuid(dataRow["SoftwareObjID"], Guid.Empty);

                JournalEntryParameterCollection parameters = new JournalEntryParameterCollection();
                parameters.Add(new JournalEntryResourceStringParameter("linkState", "Linked", typeof(Software)));
                parameters.Add(new JournalEntryDataObjectParameter("assignedFingerprint",
                    DataSchemaHelper.SPSApplicationClassBaseId, appId));

                DataLayerHelper.AddEntryToJournal(
                    DataSchemaHelper.SPSSoftwareTypeId,
                    softwareObjId,
                    ActivityAction.NewDataObjectReferenced,
                    SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, parameters);
            }
        }

        private DataRowCollection GetAssignedData()
        {
            return DataLayerHelper.ExecuteComand(GetClassificationData).Rows;
        }

        /// <summary>
        /// For where 'ClassificationResult = 0', the SQL becomes 'SELECT count(*) AS Count FROM
        /// ClassifyPreparedData WHERE ClassificationResult = 0'. count(*) returns one row even on
        /// an empty table, so Rows[0] exists.
        /// </summary>
        private int GetCount(string where)
        {
            var command = GetCountSqlCommand;
            if (where != null)
            {
                command = command + $" WHERE {where}";
            }
            DataTable data = DataLayerHelper.ExecuteComand(command);
            return ConvertHelper.ParseInt(data.Rows[0]["Count"]);
        }
    }
}
