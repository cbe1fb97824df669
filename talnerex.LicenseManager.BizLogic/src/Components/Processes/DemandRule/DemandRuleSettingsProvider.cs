/*
 * Reads demand rule configuration rows from the data layer and turns each into a
 * DemandRuleSettings object. GetSettings builds one fragment request over the demand rule class,
 * loads it, and maps every returned row through ReadFromRow. Several columns fall back from the
 * rule's own value to the value of its derived software. GetFirstRecordSettings wraps GetSettings
 * for callers that need exactly one rule, and it insists on a real object id. The demand factory
 * and the demand remove manager both read their rule values from here.
 */
using System;
using System.Collections.Generic;
using Valnonex.Common;
using System.Data;
using talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using Valnonex.DataLayer;
using System.Linq;
using Valnonex.DataProcessing.Contracts;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule
{
    internal static class DemandRuleSettingsProvider
    {
        /// <summary>
        /// Returns the settings of one rule identified by its object id. If no row matches, First
        /// throws InvalidOperationException instead of returning null, so callers never get a null
        /// result.
        /// </summary>
        public static DemandRuleSettings GetFirstRecordSettings(Guid demandRuleObjId)
        {
            // Guid.Empty is rejected because GetSettings treats it as no filter and would load
            // every rule, so First would return an unrelated rule.
            if (demandRuleObjId == Guid.Empty) throw new ArgumentException("demandRuleObjId parameter cannot be empty");
            List<DemandRuleSettings> settingsList = GetSettings(demandRuleObjId);
            return settingsList.First();
        }

        /// <summary>
        /// Loads settings for the rule with the given object id, or for every rule when the id is
        /// Guid.Empty. The list may be empty but is never null.
        /// </summary>
        public static List<DemandRuleSettings> GetSettings(Guid demandRuleObjId)
        {
            // LicenseModel and Language prefer the rule's own value and use the derived software's
            // value through ISNULL when the rule has none. The final Subquery counts the rule's
            // software relation rows, and ReadFromRow turns that count into a flag.
            var frequest = new FragmentRequestBase(
                DataSchemaHelper.LCMLicenseDemandRuleClassBaseId,
                ColumnSelectOption.DefinedColumns,
                @"ID,
                [Expression-ObjectID] as ObjectId,
                ISNULL(LicenseModel, DerivedSoftware.LicenseModel) as RuleLicenseModel,
                DerivedSoftware,
                DerivedSoftware.[Expression-ObjectID] as DerivedSoftwareObjId,
                DerivedSoftware.T(SPSCommonClassBase).State as DerivedSoftwareState,
                ISNULL([Language], DerivedSoftware.[Language]) as RuleLanguage,
                EffectiveStatuses, 
                QuerySchemaType,
                CombineCondition, 
                DataQuery.DataQuery.[Expression-ObjectID] as DataQueryObjID, 
                DataQuery.T(PDRDataQueryClassFilter).ID as DataQueryFilterID, 
                DataQuery.DataQuery.SchemaClassName as SchemaClassName,
                Enabled,
                FilterByName, 
                FilterByEnvironment, 
                FilterByInventoryNumber, 
                ConditionCostCenter, 
                ConditionLocation, 
                ConditionOrgUnit,
                Subquery([SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase1] as fs, count(fs.*), fs.FilterBySoftware = base.ID) as FilterBySoftware");

            if (demandRuleObjId != Guid.Empty)
            {
                // The object id is embedded as a quoted string literal in the where clause, so no
                // parameters are bound for this request.
                frequest.Where = string.Format("[Expression-ObjectID]='{0}'", demandRuleObjId);
            }
            frequest.SuppressSecurityColumns = true;
            frequest.SuppressTypeIDHelperColumn = true;

            frequest.Load();
            // Only the first table of the loaded data set holds the rule rows.
            DataRowCollection rows = frequest.DataSet.Tables[0].Rows;

            List<DemandRuleSettings> settingsList = new List<DemandRuleSettings>();
            foreach (DataRow row in rows)
            {
                settingsList.Add(ReadFromRow(row));
            }

            return settingsList;
        }

        /// <summary>
        /// Maps one result row using the column aliases chosen in GetSettings. Every value except
        /// Id, ObjectId and CombineCondition is read with an explicit fallback value.
        /// </summary>
        private static DemandRuleSettings ReadFromRow(DataRow row)
        {
            Guid id = ConvertHelper.ParseGuid(row["Id"]);
            Guid ruleObjId = ConvertHelper.ParseGuid(row["ObjectId"]);
            Guid licenseModel = ConvertHelper.ParseGuid(row["RuleLicenseModel"], Guid.Empty);
            Guid derivedSoftware = ConvertHelper.ParseGuid(row["DerivedSoftware"], Guid.Empty);
            Guid derivedSoftwareObjId = ConvertHelper.ParseGuid(row["DerivedSoftwareObjId"], Guid.Empty);
            // A software state with no value becomes 160, the same value GetNewDemandsInfo in the
            // demand factory puts in place of a null state in its filter.
            int derivedSoftwareState = ConvertHelper.ParseInt(row["DerivedSoftwareState"], 160);
            int language = ConvertHelper.ParseInt(row["RuleLanguage"], 0);
            // EffectiveStatuses falls back to null, unlike the other strings, which fall back to
            // an empty string.
            string effectiveStatuses = ConvertHelper.ParseString(row["EffectiveStatuses"], null);
            bool combineCondition = ConvertHelper.ParseBool(row["CombineCondition"]);
            Guid dataQueryObjId = ConvertHelper.ParseGuid(row["DataQueryObjID"], Guid.Empty);
            Guid dataQueryFilterId = ConvertHelper.ParseGuid(row["DataQueryFilterID"], Guid.Empty);
            string schemaClassName = ConvertHelper.ParseString(row["SchemaClassName"], string.Empty);
            string querySchemaType = ConvertHelper.ParseString(row["QuerySchemaType"], string.Empty);
            // A rule whose Enabled column gives no value is treated as enabled.
            bool enabled = ConvertHelper.ParseBool(row["Enabled"], true);
            string filterByName = ConvertHelper.ParseString(row["FilterByName"], string.Empty);
            string filterByEnvironment = ConvertHelper.ParseString(row["FilterByEnvironment"], string.Empty);
            string filterByInventoryNumber = ConvertHelper.ParseString(row["FilterByInventoryNumber"], string.Empty);
            Guid conditionCostCenter = ConvertHelper.ParseGuid(row["ConditionCostCenter"], Guid.Empty);
            Guid conditionLocation = ConvertHelper.ParseGuid(row["ConditionLocation"], Guid.Empty);
            Guid conditionOrgUnit = ConvertHelper.ParseGuid(row["ConditionOrgUnit"], Guid.Empty);
            // The relation count becomes a flag: for example, a count of 2 gives true, while 0 or
            // no value gives false.
            bool filterBySoftware = ConvertHelper.ParseInt(row["FilterBySoftware"], 0) > 0;

            return new DemandRuleSettings(
                id: id,
                objId: ruleObjId,
                licenseModel: licenseModel,
                targetSoftware: derivedSoftware,
                targetSoftwareObjId: derivedSoftwareObjId,
                language: language,
                targetSoftwareState: derivedSoftwareState,
                conditionCostCenter: conditionCostCenter,
                conditionLocation: conditionLocation,
                conditionOrgUnit: conditionOrgUnit,
                filterByName: filterByName,
                filterByEnvironment: filterByEnvironment,
                filterByInventoryNumber: filterByInventoryNumber,
                filterBySoftware: filterBySoftware,
                effectiveStatuses:effectiveStatuses,
                combineCondition:combineCondition,
                dataQueryId:dataQueryObjId,
                dataQueryFilter:dataQueryFilterId,
                schemaClassName:schemaClassName,
                querySchemaType:querySchemaType,
                enabled:enabled);
        }
    }
}
