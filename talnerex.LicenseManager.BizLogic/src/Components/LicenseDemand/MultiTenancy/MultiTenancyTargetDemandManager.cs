/*
 * Target-context version of MultiTenancyDemandManager. It aligns a demand's ownership (OU,
 * Location, CostCenter) with that of the demand's target asset instead of a source inventory.
 * ObjIds here are target asset ids. Demands with a source inventory that carries ownership data
 * are excluded from stamping. The stamp query writes the process id into SourceProcess, and the
 * ownership update and tenant lookup select by that id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy {
    internal class MultiTenancyTargetDemandManager : MultiTenancyDemandManager {
        protected override RelocateContext Context { get; } = RelocateContext.Target;

        public MultiTenancyTargetDemandManager() : base(Array.Empty<Guid>()) { }

        public MultiTenancyTargetDemandManager(Guid[] objIds) : base(objIds) { }

        /// <summary>
        /// Same replacement as in the installation variant, but only for application inventory rows
        /// without an OU. The tenant check uses the inventory's common-class OU.
        /// </summary>
        protected override UpdateQueryCommand GetComputerInventoryUpdateQuery() {
            var result = new UpdateQueryCommand(DataSchemaHelper.SPSInventoryClassApplicationId,
                "ReportedApplication",
                "ISNULL(ReportedApplication.GlobalApp, ReportedApplication) as ReportedApplication",
                DataLayerHelper.BuildInCondition("[Expression-ObjectID]", ObjIds) + @" AND OU IS NULL AND  
				(
					(ReportedApplication.GlobalApp IS NOT NULL 
								AND ReportedApplication.T(SPSCommonClassBase).OU NOT IN 
												Subquery(SPSOrgUnitClassBase as ou, ou.ID, 
														ou.ISTenant = 1 AND ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.T(SPSCommonClassBase).OU)
					 )
					 OR (ReportedApplication.GlobalApp IS NULL 
								AND EXISTS(Subquery(SPSOrgUnitClassBase as ou, ou.ID, 
														ou.ISTenant = 1 AND ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.T(SPSCommonClassBase).OU))
					)
				)         
				");
            return result;
        }

        /// <summary>
        /// Finds tenant org units reached through recursive OUFor from the OUs of assets that are
        /// targets of demands stamped with this process id. The cast assumes each ObjId is not
        /// null.
        /// </summary>
        protected override Guid[] GetDemandTargetTenants(Guid processId) {
            var filter = string.Format(@"ISTenant = 1 AND Recursive(OUFor).T(SPSOrgUnitClassBase).ID IN 
							SUBQUERY(SPSAssetClassBase as asset, asset.T(SPSCommonClassBase).OU,  
									EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.ID, 
											asset.[Expression-ObjectID] = d.Target.[Expression-ObjectID]
											AND d.T(LCMLicenseDemandClassState).SourceProcess = '{0}')) 
									 )", processId);

            var ou = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSOrgUnitClassBaseId, "[Expression-ObjectId] as ObjId", filter);

            var objIdList = new List<Guid>();
            foreach (DataRow rw in ou.Rows) {
                objIdList.Add((Guid)rw["ObjId"]);
            }

            return objIdList.ToArray();
        }

        /// <summary>
        /// Stamps demands whose target is in ObjIds, or any target when ObjIds is empty. A demand
        /// qualifies when no source inventory carries an OU, Location or CostCenter, and its
        /// target's OU, Location or CostCenter differs from the demand's own.
        /// </summary>
        protected override UpdateQueryCommand CreateSourceProcessUpdateQuery(Guid processId) {
            return new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
                "SourceProcess",
                $"'{processId}' AS SourceProcess",
                (ObjIds.Length > 0 ? DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID]", ObjIds) + " AND " : "") + @" 
					NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.ID, 
							base.[Expression-ObjectID] = s.[Expression-ObjectID] AND s.SourceInventory IS NOT NULL	
							AND s.SourceInventory[OU IS NOT NULL OR Location IS NOT NULL OR CostCenter IS NOT NULL]
					))
					AND (
						T(LCMLicenseDemandClassBase).Target.T(SPSCommonClassBase).OU <> T(SPSCommonClassBase).OU OR 
						T(LCMLicenseDemandClassBase).Target.T(SPSCommonClassBase).Location <> T(SPSCommonClassBase).Location OR 
						T(LCMLicenseDemandClassBase).Target.T(SPSCommonClassBase).CostCenter <> T(SPSCommonClassBase).CostCenter
					)");
        }

        /// <summary>
        /// For demands stamped with this process, copies the target asset's CostCenter, Location
        /// and OU. ISNULL keeps the demand's own value wherever the target's value is null.
        /// </summary>
        protected override UpdateQueryCommand CreateOwnershipUpdateQuery(Guid processId) {
            return new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
                "CostCenter, Location, OU",
                @"	ISNULL(T(LCMLicenseDemandClassBase).Target.T(SPSCommonClassBase).CostCenter, CostCenter) AS CostCenter,
					ISNULL(T(LCMLicenseDemandClassBase).Target.T(SPSCommonClassBase).Location, Location) AS Location,
					ISNULL(T(LCMLicenseDemandClassBase).Target.T(SPSCommonClassBase).OU, OU) AS OU",
                $"TypeID = '{DataSchemaHelper.LCMLicenseDemandTypeId}' AND T(LCMLicenseDemandClassState).SourceProcess = '{processId}'");
        }
    }
}
