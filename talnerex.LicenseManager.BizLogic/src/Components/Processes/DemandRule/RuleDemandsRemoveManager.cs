/*
 * Deletes demand source records that a demand rule no longer supports and then cleans up after
 * them. RemoveInvalidDemands first removes sources whose demands fail the rule's restriction
 * filter. It then goes through each rule settings row and removes sources whose software or
 * data-query origin is gone. After that it recalculates the rule's statistics and asks the
 * recovery manager to remove demands left without sources. Every deletion goes through
 * DeleteDemandSources, which binds @ruleId and the rule's condition values as parameters of an
 * ASQL filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule
{
    class RuleDemandsRemoveManager
    {
        public static void RemoveInvalidDemands(Guid demandRuleObjId)
        {
            // This step runs first, and through GetFirstRecordSettings it throws for Guid.Empty,
            // so the GetSettings call in the next step never runs without a rule filter.
            RemoveInvalidDemandsByRuleRestrictions(demandRuleObjId);
            RemoveInvalidDemandsDependsOnRuleDemandRelations(demandRuleObjId);
            LicenseDemandRule.RecalculateStatistics(new []{demandRuleObjId}).Execute(); 
            // Demand cleanup runs last, so it sees every source row deleted above.
            RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
        }

        private static void RemoveInvalidDemandsDependsOnRuleDemandRelations(Guid demandRuleObjId)
        {
            List<DemandRuleSettings> ruleSettingsList = DemandRuleSettingsProvider.GetSettings(demandRuleObjId);
            // Rules without a data query are software-based. The two groups are split by
            // DataQueryId and handled with different filters.
            IEnumerable<DemandRuleSettings> softwareSourceRuleSettingsList = ruleSettingsList.Where(x => x.DataQueryId == Guid.Empty);
            RemoveInvalidDemandsWithSoftwareSource(softwareSourceRuleSettingsList);
            IEnumerable<DemandRuleSettings> dataQueryRuleSettingsList = ruleSettingsList.Where(x => x.DataQueryId != Guid.Empty);
            RemoveInvalidDemandsWithDataQuerySource(dataQueryRuleSettingsList);
        }

        /// <summary>
        /// Deletes this rule's demand-rule sources whose demand no longer matches the restriction
        /// filter. Only sources whose rule exists and has no data query are deleted.
        /// </summary>
        private static void RemoveInvalidDemandsByRuleRestrictions(Guid demandRuleObjId)
        {
            var demandSourceCleanCondition = string.Format("Source = {0} AND SourceDemandRule = @ruleId ",
                (int)LicenseDemandSource.DemandRule);
            // The alias "d" must match the subquery alias used in the condition built below.
            var demandFilters = new DemandRuleFilterConstructor("d");
            DemandRuleSettings demandRuleSettings = DemandRuleSettingsProvider.GetFirstRecordSettings(demandRuleObjId);
            string restrictionFilter = demandFilters.BuildRestrictionsFilterToQueryDemandSource(demandRuleSettings);
            string ruleDoesNotExistOrHasDataQuery =
                "EXISTS(Subquery(LCMLicenseDemandClassBase as d2, d2.ID, d2.[Expression-ObjectID] = base.[Expression-ObjectID] AND (EXISTS(Subquery(LCMLicenseDemandRuleClassBase as r2, r2.id, r2.DataQuery IS NULL AND r2.[ID]=base.SourceDemandRule)))))";
            demandSourceCleanCondition = demandSourceCleanCondition +
                                         " AND NOT EXISTS(Subquery(LCMLicenseDemandClassBase as d, d.ID, " + @"
			d.[Expression-ObjectID] = base.[Expression-ObjectID] AND ("+restrictionFilter+") )) AND (" + ruleDoesNotExistOrHasDataQuery+")";
            DeleteDemandSources(demandSourceCleanCondition, demandRuleSettings);
        }


        /// <summary>
        /// For each software-based rule, first deletes sources whose demand software is not the
        /// rule's derived software, then deletes sources whose originating demands no longer
        /// qualify.
        /// </summary>
        private static void RemoveInvalidDemandsWithSoftwareSource(IEnumerable<DemandRuleSettings> ruleSettingsList)
        {
            foreach (DemandRuleSettings demandRuleSettings in ruleSettingsList)
            {
                var noRuleDoesNotExist = BuildNoRuleWithDemandSoftwareAsTargetFilter();
                DeleteDemandSources(noRuleDoesNotExist, demandRuleSettings);
                var sourceDemandDoesNotExist = BuildSourceDemandDoesNotExistFilter(demandRuleSettings);
                DeleteDemandSources(sourceDemandDoesNotExist, demandRuleSettings);
            }
        }

        /// <summary>
        /// Same first step as the software case; the second step compares the sources with a fresh
        /// run of the rule's data query.
        /// </summary>
        private static void RemoveInvalidDemandsWithDataQuerySource(IEnumerable<DemandRuleSettings> ruleSettingsList)
        {
            foreach (var demandRuleSettings in ruleSettingsList)
            {
                var noRuleDoesNotExist = BuildNoRuleWithDemandSoftwareAsTargetFilter();
                DeleteDemandSources(noRuleDoesNotExist, demandRuleSettings);
                var sourceDemandDoesNotExist = BuildSourceDataQuerySourceDoesNotExistFilter(demandRuleSettings);
                DeleteDemandSources(sourceDemandDoesNotExist, demandRuleSettings);
            }
        }

        /// <summary>
        /// Deletes the source rows that match the filter. Parameters are bound only when settings
        /// are given, and every caller here passes settings.
        /// </summary>
        private static void DeleteDemandSources(string filter, DemandRuleSettings ruleSettings)
        {
            var deleteSourcesCommand = new DeleteQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource"),
                filter);
            if (ruleSettings != null)
            {
                deleteSourcesCommand.AsqlParameters.Add("@ruleId", ruleSettings.RuleId);
                deleteSourcesCommand.AsqlParameters.Add("@targetSoftwareObjId", ruleSettings.TargetSoftwareObjId);
                deleteSourcesCommand.AsqlParameters.Add("@conditionOrgUnit", ruleSettings.ConditionOrgUnit);
                deleteSourcesCommand.AsqlParameters.Add("@conditionCostCenter", ruleSettings.ConditionCostCenter);
                deleteSourcesCommand.AsqlParameters.Add("@conditionLocation", ruleSettings.ConditionLocation);
                deleteSourcesCommand.AsqlParameters.Add("@filterByName", ruleSettings.FilterByName);
                deleteSourcesCommand.AsqlParameters.Add("@filterByInventoryNumber", ruleSettings.FilterByInventoryNumber);
                deleteSourcesCommand.AsqlParameters.Add("@filterByEnvironment", ruleSettings.FilterByEnvironment);
            }
            deleteSourcesCommand.Execute();
        }

        private static string BuildNoRuleWithDemandSoftwareAsTargetFilter()
        {
            // Matches this rule's sources when the rule's derived software is not the software of
            // the demand the source belongs to.
            var noRuleDoesNotExist = string.Format(@"Source = {0} AND SourceDemandRule = @ruleId
						AND NOT Exists(Subquery(LCMLicenseDemandRuleClassBase as r, r.id, r.[ID] = @ruleId
								AND r.DerivedSoftware.[ID] = base.T(LCMLicenseDemandClassBase).Software)) ", (int)LicenseDemandSource.DemandRule);
            return noRuleDoesNotExist;
        }

        /// <summary>
        /// Matches this rule's sources whose originating demands are gone. A demand qualifies when
        /// its software comes from the rule's source-software relations, it has the same target or
        /// both demands are anonymous, and its state is in EffectiveStatuses. It must also be a
        /// different demand, or the relation's source software must be the software of the source's
        /// own demand.
        /// </summary>
        private static string BuildSourceDemandDoesNotExistFilter(DemandRuleSettings ruleSettings)
        {
            // With CombineCondition, every related source software needs a qualifying demand, so
            // one missing software is enough to delete the source. Without it, one qualifying
            // demand for any related software keeps the source. Example: with relations to A and B
            // and only A covered, the source is deleted when combined and kept otherwise.
            if (ruleSettings.CombineCondition)
            {
                return string.Format(@"Source = {0} AND SourceDemandRule = @ruleId
						AND EXISTS(Subquery([SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase] as sr, sr.id, 
									sr.BaseSoftware =  @ruleId AND 
                                    NOT Exists(Subquery(LCMLicenseDemandClassBase as s, s.id, 
                                                sr.SourceInDemandRule = s.Software AND
								                (s.[Expression-ObjectID] <> base.[Expression-ObjectID] OR sr.SourceInDemandRule = base.T(LCMLicenseDemandClassBase).Software) AND
								                (s.Target = base.T(LCMLicenseDemandClassBase).Target OR (base.T(LCMLicenseDemandClassBase).[Anonymous] = 1 AND s.[Anonymous] = 1)) AND
								                s.T(LCMLicenseDemandClassState).State IN ({1})
                                                ))
                                    ))", (int)LicenseDemandSource.DemandRule, ruleSettings.EffectiveStatuses);
            } else
            return string.Format(@"Source = {0} AND SourceDemandRule =  @ruleId
						AND NOT Exists(Subquery(LCMLicenseDemandClassBase as s, s.id, 								
								(s.Target = base.T(LCMLicenseDemandClassBase).Target OR (base.T(LCMLicenseDemandClassBase).[Anonymous] = 1 AND s.[Anonymous] = 1)) AND
								s.T(LCMLicenseDemandClassState).State IN ({1}) AND
								EXISTS(Subquery([SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase] as sr, sr.id, 
									sr.BaseSoftware = @ruleId AND 
                                    sr.SourceInDemandRule = s.Software AND
                                    (s.[Expression-ObjectID] <> base.[Expression-ObjectID] OR sr.SourceInDemandRule = base.T(LCMLicenseDemandClassBase).Software)
                                    ))    
								))", (int)LicenseDemandSource.DemandRule, ruleSettings.EffectiveStatuses);
        }

        private static string BuildSourceDataQuerySourceDoesNotExistFilter(DemandRuleSettings ruleSettings)
        {
            // Uses the same status filter as demand creation, so an object that is still valid
            // appears in both results.
            IEnumerable<int> dataQueryStatuses = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses
                .Concat(GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses);
            IDataQueryFactory dataQueryFactory = DataQueryFactoryProvider.GetDataQueryFactory();
            IEnumerable<Guid> queryResult =
                dataQueryFactory.FetchDataQueryObjectResult(
                    ruleSettings.DataQueryId,
                    ruleSettings.DataQueryFilterId,
                    ruleSettings.QuerySchemaType,
                    "T(SPSCommonClassBase).State IN " + dataQueryStatuses.InList());

            // For dimension types, the demand's own dimension attribute is compared with the query
            // result. For other types, the demand's target entity is compared through the schema
            // class name.
            if (DemandsCreation.RuleSourceProvider.IsDimensionType(ruleSettings.QuerySchemaType))
            {
                string dimensionAttributeName = DemandsCreation.RuleSourceProvider.GetDimensionAttributeName(ruleSettings.QuerySchemaType);
                string noneInCondition = DataLayerHelper.BuildNotInCondition<Guid>(String.Format("T(SPSCommonClassBase).{0}.[Expression-ObjectID]", dimensionAttributeName), queryResult);
                return "SourceDemandRule = @ruleId AND " + noneInCondition;
            }
            string objectsNotReturnedByDataQueryCondition =
                DataLayerHelper.BuildNotInCondition<Guid>(String.Format("EC.T({0}).[Expression-ObjectID]", ruleSettings.SchemaClassName), queryResult);
            // This filter matches on SourceDemandRule alone, without the Source condition used by
            // the other filters.
            return @"SourceDemandRule = @ruleId
					AND T(LCMLicenseDemandClassBase).[Expression-ObjectID]=[Expression-ObjectID]
					AND EXISTS(SubQuery(LCMDemandEntityClassBase as EC, EC.ID, 
						EC.ID = base.T(LCMLicenseDemandClassBase).Target AND " + objectsNotReturnedByDataQueryCondition + "))";
        }
    }
}
