/*
 * Collects source demand data for a demand rule by running data-layer fragment queries against
 * license demands, demand entities and the rule's schema class. GetQuerySourceDemands sends
 * dimension query types (org unit, cost center, location) down one path and all other types down
 * an entity path. GetSourceDemands(ruleSettings) reads existing demands that match the rule's
 * restrictions and effective states, and GetSourceTargetList returns distinct target ids, either
 * from a data query or from matching demands. When CombineCondition is set, results are narrowed
 * to targets that already have a demand for every source software of the rule, using one count
 * query per target.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule.DemandsCreation
{
    /// <summary>
    ///     Source of demand data for DemandRuleService 
    /// </summary>
    internal class RuleSourceProvider
    {
        public RuleSourceProvider()
        {

        }

        /// <summary>
        /// The type name decides the path. SPSOrgUnitType, SPSCostCenterType and SPSLocationType
        /// use the dimension path, which first drops targets already covered by this rule's
        /// demands. Any other name, including null, uses the entity path, which excludes covered
        /// targets inside the query itself. In both paths targets are compared with
        /// [Expression-ObjectID], not with ID.
        /// </summary>
        public List<SourceDemandInfo> GetQuerySourceDemands(DemandRuleSettings ruleSettings, List<Guid> targets)
        {
            if (IsDimensionType(ruleSettings.QuerySchemaType))
            {
                return GetDimensionSourceDemands(ruleSettings, targets);
            }

            return GetSourceDemands(ruleSettings, targets);
        }

        /// <summary>
        /// Returns one SourceDemandInfo per existing demand whose restrictions match and whose
        /// state is in EffectiveStatuses. Id, language and license model are read from the demand
        /// row. The query-based paths instead take language and license model from the settings and
        /// leave Id empty.
        /// </summary>
        public List<SourceDemandInfo> GetSourceDemands(DemandRuleSettings ruleSettings)
        {
            var selectColumns = @"LicenseModel as DemandLicenseModel,
						[Language] as DemandRuleLanguage,				
						Target as TargetID,
						Target.T(SPSCommonClassBase).CostCenter as CostCenter,
						Target.T(SPSCommonClassBase).Location as Location,
						Target.T(SPSCommonClassBase).OU as OrgUnit,
						Id";

            var demandFilterCombiner = new DemandRuleFilterConstructor(string.Empty);
            var filter = demandFilterCombiner.BuildRestrictionsFilterToQueryDemand(ruleSettings);
            // EffectiveStatuses is placed as raw text inside IN (...), so it must already be a
            // comma-separated list that is valid ASQL. The NOT EXISTS added next drops a demand
            // when a demand for @targetSoftware exists on the same target, or both are anonymous,
            // and that demand has a source record naming @ruleId.
            var whereWhereClause = $"( {filter} ) AND T(LCMLicenseDemandClassState).State IN ({ruleSettings.EffectiveStatuses})";
            // for LRQ the source demand maybe the target demand of another rule
            //     now avoid this situation in the query
            whereWhereClause += @" AND NOT EXISTS(Subquery(LCMLicenseDemandClassBase as d, d.id,
						  d.Software = @targetSoftware AND (d.Target = base.Target OR (d.[Anonymous] = 1 AND base.[Anonymous] = 1) )
							AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, 
									d.[Expression-ObjectID] = s.[Expression-ObjectID] AND s.SourceDemandRule = @ruleId )) 
						))";

            LogHelper.WriteLog($"Collecting source demands for LRQ collateral rule with objectId='{ruleSettings.RuleObjId}'...", LogType.INFO);


            var request = new FragmentRequestBase("LCMLicenseDemandClassBase", ColumnSelectOption.InternalID, selectColumns);
            request.Where = whereWhereClause;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            // Parameters must be added before Load. The clause above uses @targetSoftware and
            // @ruleId, and the restrictions filter may use the other names.
            AddAsqlParameters(request, ruleSettings);

            DataRowCollection results;
            // The load runs inside a read-uncommitted transaction that is disposed straight away.
            // The rows are read afterwards from request.DataSet, which keeps the loaded table.
            using (var transaction = new SPSTransaction(IsolationLevel.ReadUncommitted))
            {
                request.Load(transaction);
            }

            results = request.DataSet.Tables[0].Rows;

            var result = new List<SourceDemandInfo>();
            foreach (DataRow row in results)
            {
                // DemandRuleLanguage and DemandLicenseModel are cast directly rather than parsed
                // with a default, so a DBNull in either column makes the cast throw. Target and
                // the three dimensions fall back to Guid.Empty.
                var demandInfo = new SourceDemandInfo(
                    id: ConvertHelper.ParseGuid(row["Id"]),
                    target: ConvertHelper.ParseGuid(row["TargetID"], Guid.Empty),
                    language: (int)row["DemandRuleLanguage"],
                    licenseModel: (Guid)row["DemandLicenseModel"],
                    organizationalUnit: ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty),
                    costCenter: ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty),
                    location: ConvertHelper.ParseGuid(row["Location"], Guid.Empty));

                result.Add(demandInfo);
            }

            LogHelper.WriteLog($"{result.Count} source demands were found for LRQ collateral rule with objectId='{ruleSettings.RuleObjId}'.", LogType.INFO);

            // With CombineCondition set, every demand of a target is removed if that target lacks
            // a demand for any source software linked to the rule.
            return ruleSettings.CombineCondition? FilterByCombineCondition(ruleSettings.RuleObjId, result): result;
        }

        /// <summary>
        /// Reads the settings of the rule's first record. For data-query rules it runs the stored
        /// data query and maps the returned object ids to demand entity IDs. Otherwise it takes the
        /// targets of demands that match the rule's restrictions. Copying into a HashSet collapses
        /// duplicate ids.
        /// </summary>
        public HashSet<Guid> GetSourceTargetList(Guid ruleObjId)
        {
            var ruleSettings = DemandRuleSettingsProvider.GetFirstRecordSettings(ruleObjId);
            if (ruleSettings.IsDataQuery)
            {
                var queryFactory = DataQueryFactoryProvider.GetDataQueryFactory();

                var objIdList = queryFactory.FetchDataQueryObjectResult(ruleSettings.DataQueryId, ruleSettings.DataQueryFilterId, ruleSettings.QuerySchemaType, null);

                // The data query yields [Expression-ObjectID] values, and GetDemandEntities turns
                // them into ID values of LCMDemandEntityClassBase.
                var entityTypeIds = GetDemandEntities(objIdList.ToList());

                var hashIdList = new HashSet<Guid>();
                foreach (var demandEntityId in entityTypeIds)
                {
                    var id = demandEntityId;
                    hashIdList.Add(id);
                }

                return hashIdList;
            }

            var sourceTargetIdList = GetSoftwareSourceTargetIdList(ruleSettings);

            var hashSet = new HashSet<Guid>();
            foreach (var sourceId in sourceTargetIdList)
            {
                var id = sourceId;
                hashSet.Add(id);
            }

            return hashSet;
        }

        /// <summary>
        /// Returns the ID of each demand entity whose [Expression-ObjectID] is in the list, in the
        /// order the data set returns them. Ids without a matching entity produce no row.
        /// </summary>
        private static List<Guid> GetDemandEntities(IEnumerable<Guid> objIdList)
        {
            var request = new FragmentRequestBase("LCMDemandEntityClassBase", ColumnSelectOption.InternalID, "ID"); // Avoid using @typename

            request.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", objIdList);
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;

            request.Load();

            var rows = request.DataSet.Tables[0].Rows;
            return rows.Cast<DataRow>().Select(x => ConvertHelper.ParseGuid(x["ID"])).ToList();
        }

        /// <summary>
        /// Uses the same restriction and state filter as GetSourceDemands, but without the
        /// exclusion subquery, and selects only Target. The HashSet keeps one entry when several
        /// matching demands share a target.
        /// </summary>
        private List<Guid> GetSoftwareSourceTargetIdList(DemandRuleSettings ruleSettings)
        {
            var demandFilterCombiner = new DemandRuleFilterConstructor(string.Empty);
            var restrictionsFilter = demandFilterCombiner.BuildRestrictionsFilterToQueryDemand(ruleSettings);

            var whereClause = $"( {restrictionsFilter} ) AND T(LCMLicenseDemandClassState).State IN ({ruleSettings.EffectiveStatuses})";


            var request = new FragmentRequestBase("LCMLicenseDemandClassBase", ColumnSelectOption.InternalID, "Target as Id");
            request.Where = whereClause;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            AddAsqlParameters(request, ruleSettings);

            DataRowCollection results;
            using (var transaction = new SPSTransaction(IsolationLevel.ReadUncommitted))
            {
                request.Load(transaction);
            }

            results = request.DataSet.Tables[0].Rows;
            var hashIds = new HashSet<Guid>();
            foreach (DataRow row in results)
            {
                hashIds.Add(ConvertHelper.ParseGuid(row["Id"]));
            }

            // The IEnumerable overload of FilterByCombineCondition is lazy. ToList here enumerates
            // it once, which runs one count query per distinct target.
            return ruleSettings.CombineCondition? FilterByCombineCondition(ruleSettings.RuleObjId, hashIds).ToList(): hashIds.ToList();
        }

        /// <summary>
        /// Queries the rule's SchemaClassName for objects whose object id is in targets. It skips
        /// any object whose demand entity already has a demand with a source record naming RuleId.
        /// Every result has an empty Id and takes language and license model from the settings.
        /// </summary>
        private List<SourceDemandInfo> GetSourceDemands(DemandRuleSettings ruleSettings, List<Guid> targets)
        {
            // The subqueries chain entity by object id, then demand whose Target is that entity,
            // then source record whose SourceDemandRule equals RuleId. This request gets no ASQL
            // parameters, so RuleId is written into the text.
            var where = $@"{DataLayerHelper.BuildInCondition("[Expression-ObjectID]", targets)} AND 
                NOT EXISTS(SubQuery(LCMDemandEntityClassBase as EC, EC.ID, EC.[Expression-ObjectID]=base.[Expression-ObjectID] 
                AND EXISTS(SubQuery(LCMLicenseDemandClassBase as LD, LD.ID, LD.Target=EC.ID 
                AND EXISTS(SubQuery(LCMLicenseDemandClassSource as DS, DS.ID, DS.[Expression-ObjectID]=LD.[Expression-ObjectID] 
                AND DS.SourceDemandRule='{ruleSettings.RuleId}'))))))";

            // GetSources supplies TargetID from T(LCMDemandEntityClassBase).ID, which is the
            // entity ID rather than the object id used in the filter.
            var rows = this.GetSources(ruleSettings.SchemaClassName, where);

            var result = new List<SourceDemandInfo>();

            foreach (DataRow row in rows)
            {

                var demandInfo = new SourceDemandInfo(
                    id: Guid.Empty,
                    target: ConvertHelper.ParseGuid(row["TargetID"], Guid.Empty),
                    language: ruleSettings.Language,
                    licenseModel: ruleSettings.LicenseModel,
                    organizationalUnit: ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty),
                    costCenter: ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty),
                    location: ConvertHelper.ParseGuid(row["Location"], Guid.Empty));

                result.Add(demandInfo);
            }

            return result;
        }

        /// <summary> 
        /// Adds the rule's ASQL parameters to the request.
        /// </summary>
        private void AddAsqlParameters(FragmentRequestBase request, DemandRuleSettings ruleSettings)
        {
            //Asql parameters
            request.AsqlParameters.Add("@ruleId", ruleSettings.RuleId);
            request.AsqlParameters.Add("@targetSoftware", ruleSettings.TargetSoftware);
            request.AsqlParameters.Add("@targetSoftwareObjId", ruleSettings.TargetSoftwareObjId);
            request.AsqlParameters.Add("@licenseModel", ruleSettings.LicenseModel);
            request.AsqlParameters.Add("@conditionOrgUnit", ruleSettings.ConditionOrgUnit);
            request.AsqlParameters.Add("@conditionCostCenter", ruleSettings.ConditionCostCenter);
            request.AsqlParameters.Add("@conditionLocation", ruleSettings.ConditionLocation);
            request.AsqlParameters.Add("@filterByName", ruleSettings.FilterByName);
            request.AsqlParameters.Add("@filterByInventoryNumber", ruleSettings.FilterByInventoryNumber);
            request.AsqlParameters.Add("@filterByEnvironment", ruleSettings.FilterByEnvironment);
        }

        #region [Dimension demands]

        /// <summary>
        /// string.Equals(string, string) is an ordinal, case-sensitive comparison, so only these
        /// three exact spellings count. Null yields false.
        /// </summary>
        internal static bool IsDimensionType(string typeName)
        {
            return string.Equals(typeName, "SPSOrgUnitType") ||
                   string.Equals(typeName, "SPSCostCenterType") ||
                   string.Equals(typeName, "SPSLocationType");
        }

        /// <summary>
        /// Maps the type name to the matching SPSCommonClassBase attribute and throws for any other
        /// name, so it should be called only after IsDimensionType. For example,
        /// "SPSCostCenterType" gives "CostCenter", which becomes
        /// T(SPSCommonClassBase).CostCenter.[Expression-ObjectID].
        /// </summary>
        internal static string GetDimensionAttributeName(string typeName)
        {
            if (string.Equals(typeName, "SPSOrgUnitType"))
            {
                return "OU";
            }
            if (string.Equals(typeName, "SPSCostCenterType"))
            {
                return "CostCenter";
            }
            if (string.Equals(typeName, "SPSLocationType"))
            {
                return "Location";
            }

            throw new ArgumentException("Unexpected type name: " + typeName);
        }

        /// <summary>
        /// Loads ID, demand-entity ID and the three SPSCommonClassBase dimensions from the given
        /// class. No parameters are added and no transaction is used, so the where text must be
        /// self-contained.
        /// </summary>
        private DataRowCollection GetSources(string className, string where)
        {
            var request = new FragmentRequestBase(className, ColumnSelectOption.InternalID, @"ID as ID,
                T(LCMDemandEntityClassBase).ID as TargetID, 
                T(SPSCommonClassBase).CostCenter as CostCenter,
                T(SPSCommonClassBase).Location as Location,
                T(SPSCommonClassBase).OU as OrgUnit");

            request.Where = where;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Load();

            return request.DataSet.Tables[0].Rows;
        }

        /// <summary>
        /// Finds demands that have a source record belonging to this rule, matched by rule object
        /// id, and whose dimension attribute points to one of the targets. It then returns the
        /// targets not found. For example, targets {A, B, C} with a rule demand whose OU points to
        /// B gives {A, C}. List.Contains makes this compare each target against every found id.
        /// </summary>
        private List<Guid> FilterDimensionSourceDemands(DemandRuleSettings ruleSettings, List<Guid> targets)
        {
            var attributeName = GetDimensionAttributeName(ruleSettings.QuerySchemaType);

            var where = $"T(SPSCommonClassBase).{attributeName}.[Expression-ObjectID]";

            var cond = DataLayerHelper.BuildInCondition(where, targets) ?? "";

            var whereClause = $"EXISTS(SubQuery(LCMLicenseDemandClassSource as CS, CS.ID, CS.SourceDemandRule.[Expression-ObjectID]='{ruleSettings.RuleObjId}')) AND {cond}";

            var request = new FragmentRequestBase(DataSchemaHelper.LCMLicenseDemandClassBaseId, ColumnSelectOption.InternalID, "T(SPSCommonClassBase)." + attributeName + ".[Expression-ObjectID] as ID");
            request.Where = whereClause;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Load();

            var rows = request.DataSet.Tables[0].Rows;

            var existedDemands = new List<Guid>();
            foreach (DataRow row in rows)
            {
                existedDemands.Add(ConvertHelper.ParseGuid(row["ID"], Guid.Empty));
            }

            return targets.Where(x => !existedDemands.Contains(x)).ToList();
        }

        /// <summary>
        /// Filters out targets already covered, then loads the remaining dimension objects. Target
        /// is left empty. Afterwards the dimension named by SchemaClassName is overwritten with the
        /// object's own ID.
        /// </summary>
        private List<SourceDemandInfo> GetDimensionSourceDemands(DemandRuleSettings ruleSettings, List<Guid> targets)
        {
            targets = this.FilterDimensionSourceDemands(ruleSettings, targets);

            // For OrgUnit-, CostCenter- and Location- demand query types, condition on ID/[Expression-ObjectID] does not work
            //            because RLM demand entity is base (SPSCommonClassBase).
            var where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", targets) ?? "";

            var rows = this.GetSources(ruleSettings.SchemaClassName, where);

            var result = new List<SourceDemandInfo>();

            foreach (DataRow row in rows)
            {
                var targetId = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);

                var demandInfo = new SourceDemandInfo(
                    id: Guid.Empty,
                    target: Guid.Empty,
                    language: ruleSettings.Language,
                    licenseModel: ruleSettings.LicenseModel,
                    organizationalUnit: ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty),
                    costCenter: ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty),
                    location: ConvertHelper.ParseGuid(row["Location"], Guid.Empty));

                // This branch tests SchemaClassName, not QuerySchemaType. For example, with
                // "SPSLocationClassBase", Location becomes the row ID. A class name matching none
                // of the three keeps all dimensions as read from SPSCommonClassBase.
                if (string.Equals(ruleSettings.SchemaClassName,
                        "SPSOrgUnitClassBase"))
                {
                    demandInfo.OrganizationalUnit = targetId;
                }
                else if (string.Equals(ruleSettings.SchemaClassName,
                        "SPSLocationClassBase"))
                {
                    demandInfo.Location = targetId;
                }
                else if (string.Equals(ruleSettings.SchemaClassName,
                        "SPSCostCenterClassBase"))
                {
                    demandInfo.CostCenter = targetId;
                }

                result.Add(demandInfo);
            }

            return result;
        }

        #endregion

        #region [Functions to support combine condition for a rule]

        /// <summary>
        /// Deduplicates the ids and returns a lazy Where. AllSourceDemandsExist therefore runs once
        /// per distinct id each time the result is enumerated, not when this method returns.
        /// </summary>
        private IEnumerable<Guid> FilterByCombineCondition(Guid ruleObjId, IEnumerable<Guid> demandEntityIds)
        {
            var hashIdList = new HashSet<Guid>();
            foreach (var demandEntityId in demandEntityIds)
            {
                var id = demandEntityId;
                hashIdList.Add(id);
            }

            var switchTargets = hashIdList
                .Where(x => AllSourceDemandsExist(ruleObjId, x));

            return switchTargets;
        }

        /// <summary>
        /// Checks each distinct target once, then keeps the demands whose target passed, in their
        /// original order and with duplicates. For example, demands for T1, T1 and T2, where T2
        /// lacks one source, give the two T1 demands.
        /// </summary>
        private List<SourceDemandInfo> FilterByCombineCondition(Guid ruleObjId, List<SourceDemandInfo> sourceDemands)
        {
            var excludeTargets = new HashSet<Guid>();

            var targetList = new HashSet<Guid>();
            foreach (var x in sourceDemands.Select(x => x.Target))
            {
                targetList.Add(x);
            }

            foreach (var targetId in targetList)
            {
                if (!AllSourceDemandsExist(ruleObjId, targetId))
                {
                    excludeTargets.Add(targetId);
                }
            }

            var switchDemands = sourceDemands
                .Where(x => !excludeTargets.Contains(x.Target))
                .ToList();

            return switchDemands;
        }

        /// <summary>
        /// Counts the source software linked to the rule through the schema relation
        /// (SourceInDemandRule) that has no demand for this target. It returns true when that count
        /// is zero. A rule with no linked software also gives zero because of the inner join, so it
        /// returns true.
        /// </summary>
        private bool AllSourceDemandsExist(Guid demandRuleObjId, Guid targetId)
        {
            var asqlCountMissingSourceDemand = $@"SELECT count(*) AS Count
                    FROM LCMLicenseDemandRuleClassBase DR
                    INNER JOIN [SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase] SR ON SR.BaseSoftware=DR.ID
                    LEFT JOIN LCMLicenseDemandClassBase D ON D.Software=SR.SourceInDemandRule AND D.Target = '{targetId}'
                    WHERE DR.[Expression-ObjectID]='{demandRuleObjId}'                    
                    AND D.ID IS NULL";

            var countData = DataLayerHelper.ExecuteComand(asqlCountMissingSourceDemand);
            // count(*) without GROUP BY returns exactly one row, so Rows[0] is present.
            var missingDemandCount = ConvertHelper.ParseInt(countData.Rows[0]["Count"]);

            return missingDemandCount == 0;
        }
        #endregion
    }
}
