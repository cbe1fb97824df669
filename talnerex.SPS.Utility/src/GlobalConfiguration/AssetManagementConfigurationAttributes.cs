/*
 * Loads the asset-management global configuration row and exposes its settings as read-only
 * properties that stay fixed until the next Reload. Reload reads one row of the configuration
 * class and splits its comma-separated status lists into integer lists. It uses the object-status
 * pickup table, grouped by StateGroup 5 and 6, to split the license-compliance list into asset and
 * complex-system subsets. Scalar settings are parsed with fallbacks, and IsInitialized is set only
 * after every property has been assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    /// <summary>
    /// Every property has a private setter and each collection is null until the first Reload; each
    /// Reload assigns new collections rather than changing the existing ones.
    /// </summary>
    public sealed class AssetManagementConfigurationAttributes : BaseConfigurationAttributes
    {
        private const string SPSGlobalConfigurationClassAssetManagement = "SPSGlobalConfigurationClassAssetManagement";
        public ReadOnlyCollection<int> EligibleEndOfLifeStatuses { get; private set; }
        public ReadOnlyCollection<int> RelevantForLicenseComplianceStatuses { get; private set; }
        public ReadOnlyCollection<int> AssetRelevantForLicenseComplianceStatuses { get; private set; }
        public ReadOnlyCollection<int> ComplexSystemRelevantForLicenseComplianceStatuses { get; private set; }
        public bool IsPrincipalUserAutoAssignmentEnabled { get; private set; }
        public ReadOnlyCollection<int> RelevantForAutomaticAssignmentStatuses { get; private set; }
        public int PrincipalUserAutoAssignmentLogonCountThreshold { get; private set; }
        public int PrincipalUserAutoAssignmentMaxLogonAge { get; private set; }
        public int? LogonRecordDeletedAfterDaysCount { get; private set; }
        public bool DefaultValueForApplyingToRelatedObjects { get; private set; }
        public bool UEMMode { get; private set; }
        public string UEMPermissionsBackup { get; private set; }
        public AssetManagementConfigurationAttributes()
            : base(SPSGlobalConfigurationClassAssetManagement)
        {
        }

        public override void Reload()
        {
            // Each name here must match a column read from the row below; a name left out would be
            // missing from the table, and the DataRow indexer throws for an unknown column.
            const string selectedColumns = 
@"
                EligibleEndOfLifeStatuses, 
                RelevantForLicenseComplianceStatuses,
                DefaultValueForApplyingToRelatedObjects,
                PrincipalUserAutoAssignmentEnable,
                RelevantForAutomaticAssignmentStatuses,
                PrincipalUserAutoAssignmentLogonCountThreshold,
                PrincipalUserAutoAssignmentMaxLogonAge,
                LogonRecordDeletedAfterDaysCount,
				UEMMode,
				UEMPermissionsBackup";
            var table = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(SPSGlobalConfigurationClassAssetManagement), selectedColumns, "");
            // Only the first row is used; if the load returns no rows, this index throws.
            var row = table.Rows[0];
            var statusesTable = PickupBroker.Instance.GetPickupDataTable("SPSCommonPickupObjectStatus");
            // Keeps only statuses of StateGroup 5 and 6, ordered by Position, so each lookup group
            // lists its status values in that order.
            var statusRows = statusesTable.Select("StateGroup IN (5, 6)", "Position ASC");
            // Maps each StateGroup to the status values that belong to it, for example group 6 to
            // {4, 9}.
            var statusLookup = statusRows.ToLookup(
                statusRow => ConvertHelper.ParseInt(statusRow["StateGroup"]),
                statusRow => ConvertHelper.ParseInt(statusRow["Value"]));
            var eligibleEndOfLifeStatuses = ConvertHelper.ParseString(row["EligibleEndOfLifeStatuses"]);
            // A stored value such as "3,7,12" becomes [3, 7, 12]; an empty or missing value gives
            // an empty list instead of null.
            if (!string.IsNullOrEmpty(eligibleEndOfLifeStatuses))
                EligibleEndOfLifeStatuses = eligibleEndOfLifeStatuses.Split(',').Select(s => ConvertHelper.ParseInt(s)).ToList().AsReadOnly();
            else
                EligibleEndOfLifeStatuses = new ReadOnlyCollection<int>(new List<int>(100000));

            var relevantForLicenseComplianceStatuses = ConvertHelper.ParseString(row["RelevantForLicenseComplianceStatuses"]);
            if (!string.IsNullOrEmpty(relevantForLicenseComplianceStatuses))
            {
                var allValues =
                    relevantForLicenseComplianceStatuses.Split(',').Select(s => ConvertHelper.ParseInt(s));
                // Single throws if the pickup table has no status in group 6 or group 5, so a
                // non-empty compliance list needs both groups to exist.
                var assetSpecific = statusLookup.Single(g => g.Key == 6);
                var complexSystemSpecific = statusLookup.Single(g => g.Key == 5);

                RelevantForLicenseComplianceStatuses
                    = allValues.ToList().AsReadOnly();

                // With stored values 1,4,9 and group 6 holding 4 and 9, the asset subset is [4,
                // 9], kept in stored order rather than Position order; allValues is split and
                // parsed again for each of the three lists built from it.
                AssetRelevantForLicenseComplianceStatuses
                    = allValues.Where(s => assetSpecific.Contains(s)).ToList().AsReadOnly();
                ComplexSystemRelevantForLicenseComplianceStatuses
                    = allValues.Where(s => complexSystemSpecific.Contains(s)).ToList().AsReadOnly();
            }
            else
            {
                // All three compliance lists are empty together when nothing is stored.
                RelevantForLicenseComplianceStatuses = new ReadOnlyCollection<int>(new List<int>(100000));
                AssetRelevantForLicenseComplianceStatuses = new ReadOnlyCollection<int>(new List<int>(100000));
                ComplexSystemRelevantForLicenseComplianceStatuses = new ReadOnlyCollection<int>(new List<int>(100000));
            }

            var relevantForAutomaticAssignmentStatuses = ConvertHelper.ParseString(row["RelevantForAutomaticAssignmentStatuses"]);
            if (!string.IsNullOrEmpty(relevantForAutomaticAssignmentStatuses))
                RelevantForAutomaticAssignmentStatuses = relevantForAutomaticAssignmentStatuses.Split(',').Select(s => ConvertHelper.ParseInt(s)).ToList().AsReadOnly();
            else
                RelevantForAutomaticAssignmentStatuses = new ReadOnlyCollection<int>(new List<int>(100000));
            IsPrincipalUserAutoAssignmentEnabled = ConvertHelper.ParseBool(row["PrincipalUserAutoAssignmentEnable"], false);
            PrincipalUserAutoAssignmentLogonCountThreshold = ConvertHelper.ParseInt(row["PrincipalUserAutoAssignmentLogonCountThreshold"]);
            PrincipalUserAutoAssignmentMaxLogonAge = ConvertHelper.ParseInt(row["PrincipalUserAutoAssignmentMaxLogonAge"]);
            // A database null leaves this setting null instead of parsing it to a number.
            LogonRecordDeletedAfterDaysCount = row["LogonRecordDeletedAfterDaysCount"] == DBNull.Value
                ? new int?() : ConvertHelper.ParseInt(row["LogonRecordDeletedAfterDaysCount"]);
            DefaultValueForApplyingToRelatedObjects = ConvertHelper.ParseBool(row["DefaultValueForApplyingToRelatedObjects"], false);

			UEMMode = ConvertHelper.ParseBool(row["UEMMode"], false);
			UEMPermissionsBackup = ConvertHelper.ParseString(row["UEMPermissionsBackup"], "");

			// Set last, so IsInitialized turns true only once every property above has been
			// assigned; an exception earlier leaves it unchanged.
			IsInitialized = true;
        }
    }
}
