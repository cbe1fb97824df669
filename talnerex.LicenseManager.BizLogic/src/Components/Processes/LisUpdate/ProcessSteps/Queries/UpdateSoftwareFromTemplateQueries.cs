/*
 * Holds the SQL Server scripts that bring software records (SPSSoftwareClassBase) in line with
 * their catalog templates (LISSoftwareProductClassBase). Session temp tables carry data between
 * the scripts: the Create scripts make them, the Fill scripts record missing or extra downgrade
 * and suite links as Add or Remove rows with a Sync flag, and the Delete and Insert scripts apply
 * only the Sync = 1 rows. Attribute updates copy catalog values into AutoNew software where
 * record-level or global sync allows it, and the state scripts then move rows out of AutoNew.
 * Because the temp tables are local to the session, all scripts must run on one connection.
 */
using System;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps.Queries
{
    /// <summary>
    /// Scripts for LifeCycle Content after reading dropbox file
    /// </summary>
    internal static class UpdateSoftwareFromTemplateQueries
    {

        /// <summary>
        /// Session temp tables. The Create...Table scripts must run before the Fill and Update
        /// scripts that read or write them.
        /// </summary>
        public const string DowngradesChangedSoftwareTableName = "#DowngradeChangedSoftware";
        /// <summary>
        /// Holds suite link differences as SuiteSoftware, IncludedIntoSuite, Action and Sync rows.
        /// It is written by the two FillSuitesChanges scripts and read by DeleteOldSuites,
        /// InsertNewSuites and UpdateSyncDisabledSoftware. DeleteOldSuites and InsertNewSuites
        /// spell the name out literally, so renaming it means editing them too.
        /// </summary>
        public const string SuitesChangedSoftwareTableName = "#SuiteChangedSoftware";

        /// <summary>
        /// Created by the SELECT INTO in CreateSoftwareTempTable rather than by a separate create
        /// script, so that script fails if the table already exists in the session. It is read only
        /// by UpdateObsoleteRelevantOrReportedSoftware.
        /// </summary>
        public const string TempTableName = "#LisUpdateSoftware";
        /// <summary>
        /// Holds one ID per software whose license model changed. It is filled through the OUTPUT
        /// clause of UpdateSoftwareLicenseModel and then read by
        /// GetLicenseModelChangedUsedSoftware, so CreateLicenseModelChangedTable, the update and
        /// the read must run in that order.
        /// </summary>
        public const string LicenseModelChangedSoftwareTableName = "#LicenseModelChangedSoftware";

        /// <summary>
        /// Collects links between software whose catalog templates no longer have a downgrade link.
        /// Only links where at least one side is AutoNew are considered.
        /// </summary>
        public static string FillDeletedDowngradesChanges => $@"
                INSERT INTO {DowngradesChangedSoftwareTableName}
                SELECT s2s.LicensesValidFrom, s2s.LicensesValidFor, 'Remove', case when ((sFor.LisAutoSync = 1 AND sFrom.LisAutoSync = 1) OR {LisSynchronizationEnabledFilter}) then 1 else 0 end
                FROM [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] s2s                
                INNER JOIN SPSSoftwareClassBase sFor ON sFor.ID = s2s.LicensesValidFor
                INNER JOIN SPSSoftwareClassBase sFrom ON sFrom.ID = s2s.LicensesValidFrom
                LEFT JOIN [SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase0] a ON a.LicensesValidFor = sFor.Template AND a.LicensesValidFrom = sFrom.Template
                WHERE a.ID IS NULL AND (sFor.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} OR sFrom.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew})";

        /// <summary>
        /// Collects catalog downgrade links missing from the software records, limited to software
        /// pairs in the same organizational unit.
        /// </summary>
        public static string FillAddedDowngradesChanges => $@"
                INSERT INTO {DowngradesChangedSoftwareTableName}
                SELECT sFrom.ID, sFor.ID, 'Add', case when ((sFor.LisAutoSync = 1 AND sFrom.LisAutoSync = 1) OR {LisSynchronizationEnabledFilter}) then 1 else 0 end
                FROM [SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase0] a
                INNER JOIN SPSSoftwareClassBase sFor ON sFor.Template = a.LicensesValidFor
                INNER JOIN SPSCommonClassBase sForCmn ON sForCmn.[Expression-ObjectID] = sFor.[Expression-ObjectID]
                INNER JOIN SPSSoftwareClassBase sFrom ON sFrom.Template = a.LicensesValidFrom
                INNER JOIN SPSCommonClassBase sFromCmn ON sFromCmn.[Expression-ObjectID] = sFrom.[Expression-ObjectID]
                LEFT JOIN [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] s2s ON sFor.ID = s2s.LicensesValidFor AND sFrom.ID = s2s.LicensesValidFrom
                WHERE s2s.LicensesValidFrom IS NULL AND sForCmn.OU = sFromCmn.OU AND (sFor.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} OR sFrom.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew})";

        /// <summary>
        /// Only applies removals marked for sync, so this must run after
        /// FillDeletedDowngradesChanges.
        /// </summary>
        public static string DeleteOldDowngrades => @"
                DELETE FROM s2s
                FROM [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] s2s                
                INNER JOIN #DowngradeChangedSoftware dc ON dc.LicensesValidFor = s2s.LicensesValidFor AND dc.LicensesValidFrom = s2s.LicensesValidFrom
                WHERE dc.Action = 'Remove' AND dc.Sync = 1";

        /// <summary>
        /// Adds only the Add rows marked Sync = 1, selecting columns by name, so the order of the
        /// temp table's columns does not matter. For example, with sFor.LisAutoSync = 1,
        /// sFrom.LisAutoSync = 0 and global sync off, Sync is 0 and the link is not added; with
        /// global sync on, Sync is 1 and it is added.
        /// </summary>
        public static string InsertNewDowngrades => @"
                INSERT INTO [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase](LicensesValidFor, LicensesValidFrom)
                SELECT LicensesValidFor, LicensesValidFrom
                FROM #DowngradeChangedSoftware
                WHERE Action = 'Add' AND Sync = 1";

        /// <summary>
        /// Suite counterpart of FillDeletedDowngradesChanges, matching on template suite links.
        /// </summary>
        public static string FillDeletedSuitesChanges => $@"
                INSERT INTO {SuitesChangedSoftwareTableName}
                SELECT s2s.SuiteSoftwareByTheUser, s2s.IncludedIntoSuiteByTheUser, 'Remove', case when ((sIncluded.LisAutoSync = 1 AND sSuite.LisAutoSync = 1) OR {LisSynchronizationEnabledFilter}) then 1 else 0 end
                FROM [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase3] s2s                
                INNER JOIN SPSSoftwareClassBase sIncluded ON sIncluded.ID = s2s.IncludedIntoSuiteByTheUser
                INNER JOIN SPSSoftwareClassBase sSuite ON sSuite.ID = s2s.SuiteSoftwareByTheUser
                LEFT JOIN [SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase] a ON a.IncludedIntoSuite = sIncluded.Template AND a.SuiteSoftware = sSuite.Template
                WHERE a.ID IS NULL AND (sIncluded.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} OR sSuite.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew})";

        /// <summary>
        /// Catalog suite links with no matching software link, limited to the same organizational
        /// unit and to pairs where one side is AutoNew.
        /// </summary>
        public static string FillAddedSuitesChanges => $@"
                INSERT INTO {SuitesChangedSoftwareTableName}
                SELECT sSuite.ID, sIncluded.ID, 'Add', case when ((sIncluded.LisAutoSync = 1 AND sSuite.LisAutoSync = 1) OR {LisSynchronizationEnabledFilter}) then 1 else 0 end
                FROM [SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase] a
                INNER JOIN SPSSoftwareClassBase sIncluded ON sIncluded.Template = a.IncludedIntoSuite
                INNER JOIN SPSCommonClassBase sIncludedCmn ON sIncludedCmn.[Expression-ObjectID] = sIncluded.[Expression-ObjectID]
                INNER JOIN SPSSoftwareClassBase sSuite ON sSuite.Template = a.SuiteSoftware
                INNER JOIN SPSCommonClassBase sSuiteCmn ON sSuiteCmn.[Expression-ObjectID] = sSuite.[Expression-ObjectID]
                LEFT JOIN [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase3] s2s ON sIncluded.ID = s2s.IncludedIntoSuiteByTheUser AND sSuite.ID = s2s.SuiteSoftwareByTheUser
                WHERE s2s.ID IS NULL AND sIncludedCmn.OU = sSuiteCmn.OU AND (sIncluded.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} OR sSuite.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew})";

        /// <summary>
        /// Removes only the Remove rows marked Sync = 1. Links whose Sync is 0 stay in place and
        /// are handled by UpdateSyncDisabledSoftware, which marks the software instead.
        /// </summary>
        public static string DeleteOldSuites => @"
                DELETE FROM s2s
                FROM [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase3] s2s                
                INNER JOIN #SuiteChangedSoftware sc ON sc.SuiteSoftware = s2s.SuiteSoftwareByTheUser AND sc.IncludedIntoSuite = s2s.IncludedIntoSuiteByTheUser
                WHERE sc.Action = 'Remove' AND sc.Sync = 1";

        /// <summary>
        /// Maps the temp table's IncludedIntoSuite to IncludedIntoSuiteByTheUser and its
        /// SuiteSoftware to SuiteSoftwareByTheUser. It only inserts Add rows, and those were
        /// collected only where no matching software link existed.
        /// </summary>
        public static string InsertNewSuites => @"
                INSERT INTO [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase3](IncludedIntoSuiteByTheUser, SuiteSoftwareByTheUser)
                SELECT IncludedIntoSuite, SuiteSoftware
                FROM #SuiteChangedSoftware
                WHERE Action = 'Add' AND Sync = 1";

        /// <summary>
        /// Produces a SQL predicate that is always true or always false, so each script can OR it
        /// with per-record auto-sync. It is read again every time a script is built, unlike the
        /// static readonly scripts.
        /// </summary>
        public static string LisSynchronizationEnabledFilter => GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableLISSynchronization ? "1 = 1" : "1 = 0";

        /// <summary>
        /// Each static readonly script is built once per process, so it keeps the configuration
        /// state from that moment.
        /// </summary>
        public static readonly string CreateSoftwareTempTable = $@"
                SELECT t.ID as TemplateId, s_obs.ID as ObsoleteSoftId, s_obs.[Expression-ObjectID] AS ObsoleteSoftwareObjectId,
                CASE WHEN (s_obs.toLicense = 1 OR (l.ID IS NOT NULL OR d.ID IS NOT NULL OR s_obs.InstallationCount > 0)) THEN 1 ELSE 0 END AS IsRelevantOrReported
                INTO {TempTableName}
                FROM SPSSoftwareClassBase s_obs
                INNER JOIN LISSoftwareProductClassBase t_obs on t_obs.ID = s_obs.Template
                LEFT JOIN LISSoftwareProductClassBase t ON t.SourceID = t_obs.SuccessorSourceID and ISNULL(t.Obsolete, 0) = 0
                LEFT JOIN SPSSoftwareClassBase s ON s.Template = t.ID
                LEFT JOIN SPSAssetClassLicense l ON l.Software = s_obs.ID
                LEFT JOIN LCMLicenseDemandClassBase d ON d.Software = s_obs.ID
                WHERE s_obs.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} AND t_obs.Obsolete = 1";

        /// <summary>
        /// Needs CreateSoftwareTempTable first. Every listed software becomes Updated, but its
        /// template moves to the successor only when it is relevant or reported and a successor
        /// exists. For example, toLicense = 0, no license, no demand and InstallationCount = 0 give
        /// IsRelevantOrReported = 0, so the obsolete template is kept. Since the state leaves
        /// AutoNew, the later AutoNew-only updates skip these rows.
        /// </summary>
        public static readonly string UpdateObsoleteRelevantOrReportedSoftware = $@"
                UPDATE s
                SET Template = (CASE WHEN temp.IsRelevantOrReported = 1 AND temp.TemplateId IS NOT NULL THEN temp.TemplateId ELSE Template end), 
                    LisState = {SoftwareState.LISSoftwareProductClass_Updated}
                FROM SPSSoftwareClassBase s
                INNER JOIN {TempTableName} temp ON temp.ObsoleteSoftId = s.ID";

        /// <summary>
        /// Closes the AutoNew pass: obsolete templates become Deactivated and the rest
        /// NeedsFollowUp. Run it after the attribute updates, which only touch AutoNew rows.
        /// </summary>
        public static readonly string UpdateChangedSoftware = $@"UPDATE s
                SET s.LisState = CASE WHEN ls.Obsolete = 1 THEN {SoftwareState.LISSoftwareProductClass_Deactivated} ELSE {SoftwareState.LISSoftwareProductClass_NeedsFollowUp} END
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}";

        /// <summary>
        /// Unlike the other state updates, this matches software in any state except Deactivated
        /// whose template is obsolete. Rows that UpdateObsoleteRelevantOrReportedSoftware left on
        /// an obsolete template are therefore deactivated if this runs after it.
        /// </summary>
        public static readonly string UpdateDiscontinuedSoftware = $@"UPDATE s
                SET s.LisState = {SoftwareState.LISSoftwareProductClass_Deactivated}
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE ls.Obsolete = 1 AND s.LisState <> {SoftwareState.LISSoftwareProductClass_Deactivated}";

        /// <summary>
        /// Both sides are cut to 100 characters before comparing, so a catalog name longer than the
        /// stored one does not count as a change on every run. For example, a 120-character catalog
        /// name stored as its first 100 characters compares equal next time.
        /// </summary>
        public static string UpdateSoftwareName => $@"UPDATE s                
                SET s.Name = LEFT(ls.Name, 100)
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE LEFT(s.Name, 100) <> LEFT(ls.Name, 100) 
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} 
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// An empty or NULL catalog version is stored as 'Non-specific'. NonSpecificVersion is 1
        /// for an empty, NULL or literal 'Non-specific' version: a NULL version gives
        /// 'Non-specific' and 1, while '2.0' gives '2.0' and 0. The WHERE clause applies the same
        /// mapping, so rows that already hold the mapped value are skipped.
        /// </summary>
        public static string UpdateSoftwareVersion => $@"UPDATE s
                SET s.Version = case when isnull(ls.Version, '') <> '' then LEFT(ls.Version, 100) else 'Non-specific' end, 
                    s.NonSpecificVersion = case when isnull(ls.Version, '') = '' OR ls.Version = 'Non-specific' then 1 else 0 end
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE LEFT(s.Version, 100) <> (case when LEN(isnull(ls.Version, '')) > 0 then LEFT(ls.Version, 100) else 'Non-specific' end)
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// NOT EXISTS over INTERSECT treats two NULLs as equal and NULL against a value as
        /// different, which a plain &lt;&gt; would not. Both sides are cut to 150 characters,
        /// matching the stored length.
        /// </summary>
        public static string UpdateSoftwareProductFamily => $@"UPDATE s
                SET s.ProductFamily = LEFT(ls.ProductFamily, 150)
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE NOT EXISTS(SELECT LEFT(s.ProductFamily, 150) INTERSECT SELECT LEFT(ls.ProductFamily, 150)) 
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// The OUTPUT clause writes the ID of each changed row into the temp table, so that table
        /// must already exist or the statement fails. Only rows whose model actually differs are
        /// recorded.
        /// </summary>
        public static string UpdateSoftwareLicenseModel => $@"UPDATE s
                SET s.LicenseModel = ls.LicenseModel
                OUTPUT INSERTED.ID INTO {LicenseModelChangedSoftwareTableName}
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE s.LicenseModel <> ls.LicenseModel
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// Returns only software that has demands or licenses, after a license model change.
        /// </summary>
        public static string GetLicenseModelChangedUsedSoftware => $@"SELECT s.[Expression-ObjectID]
                FROM SPSSoftwareClassBase s
                INNER JOIN {LicenseModelChangedSoftwareTableName} c ON c.ID = s.ID
                WHERE (EXISTS (SELECT '' FROM LCMLicenseDemandClassBase WHERE Software = s.ID) OR EXISTS (SELECT '' FROM SPSAssetClassLicense WHERE Software = s.ID))
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// Copies Publisher into Manufacturer. The &lt;&gt; test skips rows where either side is
        /// NULL; UpdateMissingSoftwareManufacturer covers the case where the manufacturer is NULL.
        /// </summary>
        public static string UpdateSoftwareManufacturer => $@"UPDATE s
                SET s.Manufacturer = ls.Publisher
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE s.Manufacturer <> ls.Publisher
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";
        
        /// <summary>
        /// Plain &lt;&gt; never matches a NULL manufacturer, so that case is filled in separately
        /// here.
        /// </summary>
        public static string UpdateMissingSoftwareManufacturer => $@"UPDATE s
                SET s.Manufacturer = ls.Publisher
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE s.Manufacturer IS NULL AND ls.Publisher IS NOT NULL
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// Same pattern as the manufacturer update: only AutoNew rows whose ProductGroup differs
        /// under &lt;&gt; are copied, and only when record-level or global sync allows it.
        /// </summary>
        public static string UpdateSoftwareProductGroup => $@"UPDATE s
                SET s.ProductGroup = ls.ProductGroup
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE s.ProductGroup <> ls.ProductGroup
                        AND s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew}
                        AND (s.LisAutoSync = 1 OR {LisSynchronizationEnabledFilter})";

        /// <summary>
        /// When sync is off for the record and globally, differences are not copied. The record is
        /// only marked Updated, or Deactivated if obsolete. This must run after the Fill scripts so
        /// the Sync = 0 rows exist.
        /// </summary>
        public static string UpdateSyncDisabledSoftware => $@"UPDATE s
                SET s.LisState =  CASE WHEN ls.Obsolete = 1 THEN {SoftwareState.LISSoftwareProductClass_Deactivated} ELSE {SoftwareState.LISSoftwareProductClass_Updated} END
                FROM SPSSoftwareClassBase s
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                WHERE s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} AND s.LisAutoSync = 0 AND NOT ({LisSynchronizationEnabledFilter})
                        AND (
                                LEFT(s.Name, 100) <> LEFT(ls.Name, 100) 
                                OR LEFT(s.Version, 100) <> (case when LEN(isnull(ls.Version, '')) > 0 then LEFT(ls.Version, 100) else 'Non-specific' end)
                                OR NOT EXISTS(SELECT LEFT(s.ProductFamily, 150) INTERSECT SELECT LEFT(ls.ProductFamily, 150))
                                OR s.ProductGroup <> ls.ProductGroup 
                                OR s.Manufacturer <> ls.Publisher 
                                OR s.LicenseModel <> ls.LicenseModel
                                OR s.ID in (SELECT IncludedIntoSuite FROM {SuitesChangedSoftwareTableName} where Sync = 0)
                                OR s.ID in (SELECT SuiteSoftware FROM {SuitesChangedSoftwareTableName} where Sync = 0)
                                OR s.ID in (SELECT LicensesValidFrom FROM {DowngradesChangedSoftwareTableName} where Sync = 0)
                                OR s.ID in (SELECT LicensesValidFor FROM {DowngradesChangedSoftwareTableName} where Sync = 0)
                            )";

        /// <summary>
        /// Action holds 'Add' or 'Remove' and Sync holds the result of the Fill scripts' CASE. This
        /// must run before FillDeletedDowngradesChanges and FillAddedDowngradesChanges, and a
        /// second create in the same session fails because the table already exists.
        /// </summary>
        public static readonly string CreateDowngradeChangesTable = $"create table {DowngradesChangedSoftwareTableName} (LicensesValidFrom uniqueidentifier, LicensesValidFor uniqueidentifier, Action nvarchar(10), Sync bit)";
        /// <summary>
        /// Suite counterpart of the downgrade table, with the same Action and Sync meaning. It must
        /// exist before the FillSuitesChanges scripts run.
        /// </summary>
        public static readonly string CreateSuitesChangedSoftwareTable = $"create table {SuitesChangedSoftwareTableName} (SuiteSoftware uniqueidentifier, IncludedIntoSuite uniqueidentifier, Action nvarchar(10), Sync bit)";
        /// <summary>
        /// A single ID column that matches the OUTPUT INSERTED.ID of UpdateSoftwareLicenseModel.
        /// </summary>
        public static readonly string CreateLicenseModelChangedTable = $"CREATE TABLE {LicenseModelChangedSoftwareTableName} (ID uniqueidentifier)";

        /// <summary>
        /// Copies template executables that the software lacks, matching on file name and version,
        /// so running it again adds no duplicates.
        /// </summary>
        public static readonly string CreateExecutableRows = $@"INSERT INTO SPSApplicationUsageClassExecutable(Executable, UsedInTypeSPSSoftwareType, Version)
                SELECT FileName, s.[Expression-ObjectID], FileVersion
                FROM SPSSoftwareClassBase s                
                INNER JOIN LISSoftwareProductClassBase ls ON ls.ID = s.Template
                INNER JOIN LISSoftwareProductClassExecutable lis_ex ON lis_ex.[Expression-ObjectID] = ls.[Expression-ObjectID]                
                LEFT JOIN SPSApplicationUsageClassExecutable ex ON ex.[Expression-ObjectID] = s.[Expression-ObjectID] AND ex.Executable = lis_ex.FileName AND ex.Version = lis_ex.FileVersion
                WHERE s.LISState = {SoftwareState.LISSoftwareProductClass_AutoNew} AND ex.ID IS NULL";
    }
}
