/*
 * Creates license demands for one demand rule, identified by its object id.
 * CreateDemandsFromDemandRule checks a configuration switch and the rule's Enabled flag, then
 * takes one of two paths. A rule with a data query runs that query and turns the returned objects
 * into source records. Any other rule must have a license model that is relevant for its target
 * software, and its sources come from software relations. Both paths read shared rule values
 * through GetNewDemandsInfo and create one demand per source through CreateDemand, keeping the
 * unique new ids, and then the rule's statistics are recalculated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule.DemandsCreation
{
    class RuleDemandsFactory
    {
        /// <summary>
        /// Object id of the rule. Every query in this class is keyed on it rather than on the
        /// rule's row ID.
        /// </summary>
        private readonly Guid _ruleObjId;
        private readonly RuleSourceProvider _ruleSourceProvider;

        /// <summary>
        /// The configured software statuses, rendered by InList so they can follow IN directly in
        /// the GetNewDemandsInfo filter.
        /// </summary>
        protected string RelevantForSoftwareStatuses
        {
            get
            {
                return GlobalConfigurationProvider.Instance.LicenseManagementConfiguration
                    .RelevantForSoftwareStatuses.InList();
            }
        }

        public RuleDemandsFactory(Guid ruleObjId)
        {
            _ruleObjId = ruleObjId;
            _ruleSourceProvider = new RuleSourceProvider();
        }

        /// <summary>
        /// Returns the ids of newly created demands. The array is empty when the process is
        /// switched off, the rule is disabled or invalid, or nothing was created.
        /// </summary>
        public Guid[] CreateDemandsFromDemandRule()
        {
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.Log.Info("Creating demands from demand rules is disabled. See 'talnerex.LicenseManager-disableLCM' setting in SPS.config.");
                return new Guid[0];
            }
            // Throws if no rule matches, because GetFirstRecordSettings uses First.
            DemandRuleSettings ruleInfo = DemandRuleSettingsProvider.GetFirstRecordSettings(_ruleObjId);
            if (!ruleInfo.Enabled) return new Guid[0];
            List<Guid> newDemands;
            if (ruleInfo.IsDataQuery)
            {
                newDemands = CreateDemandsFromDataQuery(ruleInfo);
            }
            else
            {
                // A software-based rule is valid only if its license model is among the relevant
                // license models of its target software.
                bool ruleIsValid = DemandRuleIsValid(ruleInfo.TargetSoftware, ruleInfo.LicenseModel);
                if (!ruleIsValid)
                {
                    LogHelper.Log.Warning($"Demand rule with objId={_ruleObjId} is invalid. Creating demands skipped.");
                    return new Guid[0];
                }
                newDemands = CreateDemandsFromSoftwareSources(ruleInfo);
            }

            LogHelper.WriteLog("Recalculating demand rule statistics.", LogType.DEBUG);
            // Statistics are recalculated only after a creation path has run. The early returns
            // above skip this step, but a run that created zero demands still reaches it.
            DataLayerHelper.ExecuteCommand(LicenseDemandRule.RecalculateStatistics(new[] { _ruleObjId }));
            return newDemands.ToArray();
        }

        private List<Guid> CreateDemandsFromSoftwareSources(DemandRuleSettings ruleOptionInfo)
        {
            List<SourceDemandInfo> demandDependencies = _ruleSourceProvider.GetSourceDemands(ruleOptionInfo);
            var createdDemands = new List<Guid>();
            // With no sources the rule lookup is skipped, so no error is logged even when the
            // target software is not relevant.
            if (demandDependencies.Count == 0) return createdDemands;
            NewDemandInfo creationCandidateDemandInfo = GetNewDemandsInfo();
            // GetNewDemandsInfo returns null both when the rule is not found and when its derived
            // software's state is outside the relevant statuses.
            if (creationCandidateDemandInfo == null)
            {
                LogError(string.Format("Could not create LRQs for LRQ collateral rule with objectId='{0}' as target software is not found or not in relevant for license compliance status.", _ruleObjId));
                return createdDemands;
            }

            createdDemands = CreateDemands(demandDependencies, creationCandidateDemandInfo);
            return createdDemands;
        }

        private List<Guid> CreateDemandsFromDataQuery(DemandRuleSettings demandRuleSettings)
        {
            // Objects returned by the data query are limited to states relevant for license
            // compliance or for compliance persons. The remove manager builds the same filter, so
            // created demands and kept demands are judged on the same set.
            IEnumerable<int> dataQueryStatuses = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses
                .Concat(GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses);
            IDataQueryFactory dataQueryFactory = DataQueryFactoryProvider.GetDataQueryFactory();
            IEnumerable<Guid> dataQueryResult =
                dataQueryFactory.FetchDataQueryObjectResult(
                    demandRuleSettings.DataQueryId,
                    demandRuleSettings.DataQueryFilterId,
                    demandRuleSettings.QuerySchemaType,
                    "T(SPSCommonClassBase).State IN " + dataQueryStatuses.InList());

            List<SourceDemandInfo> sourceDemands = _ruleSourceProvider.GetQuerySourceDemands(demandRuleSettings, dataQueryResult.ToList());
            var createdDemands = new List<Guid>();
            if (sourceDemands.Count == 0) return createdDemands;
            NewDemandInfo demandInfo = GetNewDemandsInfo();
            if (demandInfo == null)
            {
                LogError(string.Format("Could not create LRQs for LRQ collateral rule with objectId='{0}' as target software is not found or not in relevant for license compliance status.", _ruleObjId));
                return createdDemands;
            }

            // This loop has no existing-demand check, unlike CreateDemands; only an id returned
            // twice within this run is dropped.
            foreach (SourceDemandInfo sourceDemandInfo in sourceDemands)
            {
                Guid newDemandId = CreateDemand(demandInfo, sourceDemandInfo);
                if (newDemandId != Guid.Empty && !createdDemands.Contains(newDemandId))
                {
                    createdDemands.Add(newDemandId);
                }
            }

            LogHelper.WriteLog($"{createdDemands.Count} demands were created from query dependencies.",LogType.INFO);
            return createdDemands;
        }

        private List<Guid> CreateDemands(List<SourceDemandInfo> sourceDemands,
            NewDemandInfo creationCandidateDemandInfo)
        {
            var createdDemands = new List<Guid>();
            foreach (SourceDemandInfo sourceDemandInfo in sourceDemands)
            {
                // A source is skipped when this rule already has a demand for the same software
                // and target.
                bool demandExists = CheckTargetSoftwareDemandExists(sourceDemandInfo.Target,
                    creationCandidateDemandInfo.Software, creationCandidateDemandInfo.RuleId);
                if (demandExists)
                {
                    continue;
                }
                Guid newDemandId = CreateDemand(creationCandidateDemandInfo, sourceDemandInfo);
                if (newDemandId != Guid.Empty && !createdDemands.Contains(newDemandId))
                {
                    createdDemands.Add(newDemandId);
                }
            }

            LogHelper.WriteLog($"{createdDemands.Count} demands were created from software dependencies.", LogType.INFO);
            return createdDemands;
        }

        /// <summary>
        /// Builds one demand from the rule values and one source. Any exception is logged at debug
        /// level and turned into Guid.Empty, which both callers ignore, so one failing source does
        /// not stop the others.
        /// </summary>
        private Guid CreateDemand(NewDemandInfo newDemandInfo, SourceDemandInfo sourceDemandInfo)
        {
            try
            {
                // Rule values win when they are set. Guid.Empty as license model and -1 as
                // language mean the rule has none, so the source's value is used: a rule language
                // of -1 with a source language of 7 gives 7, and a rule language of 3 gives 3.
                Guid demandLicenseModel = (newDemandInfo.LicenseModel != Guid.Empty)
                    ? newDemandInfo.LicenseModel
                    : sourceDemandInfo.LicenseModel;
                int demandLanguage = (newDemandInfo.Language != -1)
                    ? newDemandInfo.Language
                    : sourceDemandInfo.Language;
                var countExpression = string.Empty;
                // A count expression is looked up only when the license model comes from the rule;
                // a model taken from the source leaves the expression empty.
                if (newDemandInfo.LicenseModel != Guid.Empty)
                {
                    countExpression = LicenseModelRepository.GetCountExpression(newDemandInfo.LicenseModel);
                }

                // Each demand has a count of 1 and is marked as coming from a demand rule, with
                // the rule's row ID as source id. Cost center, organizational unit and location
                // come from the source.
                var demandInfo = new LicenseDemandInfo
                {
                    Software = newDemandInfo.Software,
                    Target = sourceDemandInfo.Target,
                    Count = 1,
                    CountExpression = countExpression,
                    LicenseModel = demandLicenseModel,
                    Language = demandLanguage,

                    CostCenter = sourceDemandInfo.CostCenter,
                    OU = sourceDemandInfo.OrganizationalUnit,
                    Location = sourceDemandInfo.Location,

                    Source = LicenseDemandSource.DemandRule,
                    SourceID = newDemandInfo.RuleId
                };

                return LicenseDemandManager.Instance.CreateDemand(demandInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Debug($"Create demand from LRQ rule with id='{newDemandInfo.RuleId}' failed: {ex}. Skip record.");
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Reads the rule's row ID, software, language and license model by object id. It returns
        /// null when the rule is not found or when its derived software's state, with a null state
        /// treated as 160, is not in RelevantForSoftwareStatuses.
        /// </summary>
        private NewDemandInfo GetNewDemandsInfo()
        {
            var demandInfoColumns =
                @"RelatedLCMLicenseDemandRuleClassBase.ID as SourceID, 
                    ISNULL(RelatedLCMLicenseDemandRuleClassBase.LicenseModel, RelatedLCMLicenseDemandRuleClassBase.DerivedSoftware.LicenseModel) as LicenseModel,
					ISNULL(RelatedLCMLicenseDemandRuleClassBase.Language, RelatedLCMLicenseDemandRuleClassBase.DerivedSoftware.Language) as Language, 
					RelatedLCMLicenseDemandRuleClassBase.DerivedSoftware.ID as Software";

            var filter =
                "ISNULL(RelatedLCMLicenseDemandRuleClassBase.DerivedSoftware.T(SPSCommonClassBase).State, 160) IN " + RelevantForSoftwareStatuses;

            var values = ObjectReader.GetValues("LCMLicenseDemandRuleType", _ruleObjId, demandInfoColumns, filter);
            if (values == null) return null;
            var software = 
                ConvertHelper.ParseGuid(values["Software"], Guid.Empty);
            var ruleId = ConvertHelper.ParseGuid(values["SourceID"]);
            // -1 and Guid.Empty are the not-set markers that CreateDemand checks.
            var language = ConvertHelper.ParseInt(values["Language"], -1);
            var licenseModel =
                ConvertHelper.ParseGuid(values["LicenseModel"], Guid.Empty);
            return new NewDemandInfo(software, ruleId, language, licenseModel);
        }

        private bool CheckTargetSoftwareDemandExists(Guid target, Guid software, Guid ruleId)
        {
            // True if there is a demand for this software and target that also has a source row
            // pointing at this rule. ISNULL turns a null Target into Guid.Empty, so a target of
            // Guid.Empty matches demands that have no target.
            string filter = string.Format(@"Software = '{0}' AND ISNULL(Target, '{1}') = '{2}'
										AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, 
											base.[Expression-ObjectID] = s.[Expression-ObjectID] AND s.SourceDemandRule = '{3}'))",
                                            software, Guid.Empty, target, ruleId);
            var fragmentRequestBase = new FragmentRequestBase(
                DataSchemaHelper.LCMLicenseDemandClassBaseId, 
                ColumnSelectOption.DefinedColumns, "'X' as Result");
            fragmentRequestBase.Where = filter;
            fragmentRequestBase.SuppressSecurityColumns = true;
            fragmentRequestBase.SuppressTypeIDHelperColumn = true;
            fragmentRequestBase.Load();
            return fragmentRequestBase.DataSet.Tables[0].Rows.Count > 0;

        }

        /// <summary>
        /// Looks for a row linking the target software to the license model among the software's
        /// relevant license models; if there is no such row, the rule is invalid.
        /// </summary>
        private bool DemandRuleIsValid(Guid targetSoftware, Guid licenseModel)
        {
            DataTable table = FragmentRequestBase.SimpleLoad(
                DataSchemaHelper.SPSSoftwareClassRelevantLicenseModelsId,
                "ID",
                string.Format("T(SPSSoftwareClassBase).ID = '{0}' AND LicenseModel = '{1}'", targetSoftware, licenseModel));
            return table.Rows.Count > 0;
        }

        private void LogError(string message)
        {
            LogHelper.WriteLog(message, LogType.ERROR);
        }

        /// <summary>
        /// Rule-level values shared by every demand created in one run. A Language of -1 and a
        /// LicenseModel of Guid.Empty mean the value is not set.
        /// </summary>
        private class NewDemandInfo
        {
            public readonly Guid Software;
            public readonly Guid RuleId;
            public readonly int Language;
            public readonly Guid LicenseModel;
            public NewDemandInfo(Guid software, Guid ruleId, int language, Guid licenseModel)
            {
                Software = software;
                RuleId = ruleId;
                Language = language;
                LicenseModel = licenseModel;
            }
        }

    }
}
