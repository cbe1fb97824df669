/*
 * Installation-context version of MultiTenancyDemandManager. It supplies the queries that align a
 * license demand's ownership (OU, Location, CostCenter) with that of its source application
 * inventory record. ObjIds here are inventory ids. The stamp query marks demand state rows with a
 * process id, and the ownership query and the tenant lookup then select by that same id.
 * SourceProcess is the state these queries share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy {
    internal class MultiTenancyInstallationDemandManager : MultiTenancyDemandManager {
        protected override RelocateContext Context { get; } = RelocateContext.Installation;

        public MultiTenancyInstallationDemandManager() : base(Array.Empty<Guid>()) { }

        public MultiTenancyInstallationDemandManager(Guid[] objIds) : base(objIds) { }

        /// <summary>
        /// On application inventory rows that have an OU, replaces the reported application with
        /// its global application. This applies when the reported application's OU is not among the
        /// tenant org units reached from the inventory's OU through the recursive OUFor chain.
        /// </summary>
        protected override UpdateQueryCommand GetComputerInventoryUpdateQuery() {
            var result = new UpdateQueryCommand(DataSchemaHelper.SPSInventoryClassApplicationId,
                "ReportedApplication",
                "ISNULL(ReportedApplication.GlobalApp, ReportedApplication) as ReportedApplication",
                DataLayerHelper.BuildInCondition("ID", ObjIds) + @" AND OU IS NOT NULL AND
									( (ReportedApplication.GlobalApp IS NOT NULL 
													AND ReportedApplication.T(SPSCommonClassBase).OU NOT IN 
																	Subquery(SPSOrgUnitClassBase as ou, ou.ID, 
																			ou.ISTenant = 1 AND ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.OU)
										 )
										 OR (ReportedApplication.GlobalApp IS NULL 
													AND EXISTS(Subquery(SPSOrgUnitClassBase as ou, ou.ID, 
																			ou.ISTenant = 1 AND ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.OU))
										)
									)");
            return result;
        }

        /// <summary>
        /// Finds tenant org units reached through recursive OUFor from the OUs of application
        /// inventory rows. These rows must be sources of demands stamped with this process id. The
        /// cast assumes each ObjId is not null.
        /// </summary>
        protected override Guid[] GetDemandTargetTenants(Guid processId) {
            var filter = string.Format(@"ISTenant = 1 AND Recursive(OUFor).T(SPSOrgUnitClassBase).ID IN 
							SUBQUERY( SPSInventoryClassApplication as inv, inv.OU, inv.OU IS NOT NULL AND
									EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.ID, 
											inv.ID = s.SourceInventory 
											AND s.T(LCMLicenseDemandClassState).SourceProcess = '{0}')) 
									 )", processId);

            var ou = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSOrgUnitClassBaseId, "[Expression-ObjectId] as ObjId", filter);

            var objIdList = new List<Guid>();
            foreach (DataRow rw in ou.Rows) {
                objIdList.Add((Guid)rw["ObjId"]);
            }

            return objIdList.ToArray();
        }

        /// <summary>
        /// Stamps the process id on demands with a source inventory that has an OU, Location or
        /// CostCenter which differs from the demand's own. An empty ObjIds drops the inventory
        /// restriction and checks all sources.
        /// </summary>
        protected override UpdateQueryCommand CreateSourceProcessUpdateQuery(Guid processId) {
            return new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
                "SourceProcess",
                $"'{processId}' AS SourceProcess",
                "EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.ID, \r\n\t\t\t\t\tbase.[Expression-ObjectID] = s.[Expression-ObjectID] " + (ObjIds.Length > 0 ? " AND " + DataLayerHelper.BuildInCondition("s.SourceInventory", ObjIds) : "") + @"
					AND s.SourceInventory[OU IS NOT NULL OR Location IS NOT NULL OR CostCenter IS NOT NULL]
					AND (
						base.T(SPSCommonClassBase).OU <> s.SourceInventory.OU OR
						base.T(SPSCommonClassBase).Location <> s.SourceInventory.Location OR 
						base.T(SPSCommonClassBase).CostCenter <> s.SourceInventory.CostCenter
					)
				))");
        }

        /// <summary>
        /// For demands stamped with this process, copies the source inventory's CostCenter,
        /// Location and OU. ISNULL keeps the demand's own value wherever the inventory value is
        /// null.
        /// </summary>
        protected override UpdateQueryCommand CreateOwnershipUpdateQuery(Guid processId) {
            return new UpdateQueryCommand(DataSchemaHelper.SPSCommonClassBaseId,
                "CostCenter, Location, OU",
                @"ISNULL(T(LCMLicenseDemandClassSource).SourceInventory.CostCenter, CostCenter) AS CostCenter,
				  ISNULL(T(LCMLicenseDemandClassSource).SourceInventory.Location, Location) AS Location,
				  ISNULL(T(LCMLicenseDemandClassSource).SourceInventory.OU, OU) AS OU",
                $"TypeID = '{DataSchemaHelper.LCMLicenseDemandTypeId}' AND T(LCMLicenseDemandClassState).SourceProcess = '{processId}'");
        }
    }
}
