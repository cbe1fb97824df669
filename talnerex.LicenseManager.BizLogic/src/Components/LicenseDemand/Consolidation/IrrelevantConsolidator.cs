/*
 * Decides whether a license demand should be consolidated as irrelevant. GetDemand loads one
 * demand row by object id with four flags: the license model's installation-based setting, the
 * manual flag, and two computed flags for whether the demand has an inventory source and whether
 * it has any other source. NeedConsolidation then says yes only when the demand is neither
 * installation-based nor manual and every source it has is an inventory source.
 */
using System;
using System.Data;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using EntityRowParser = talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation
{
    /// <summary>
    /// Consolidate software demand as irrelevant
    /// </summary>
    internal class IrrelevantConsolidator
    {
        /// <summary>
        /// Check if an demand need consolidate as irrelevant
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns></returns>
        public static bool NeedConsolidation(System.Guid demandObjId)
        {
            // Loads the flags with one query and passes the decision to the overload below.
            IrrelevantConsolidationDemandInfo demand = GetDemand(demandObjId);
            return NeedConsolidation(demand);
        }

        /// <summary>
        /// Check if an demand need consolidate as irrelevant
        /// </summary>
        /// <param name="demand"></param>
        /// <returns></returns>
        public static bool NeedConsolidation(IrrelevantConsolidationDemandInfo demand)
        {
            // Installation-based or manual demands are never consolidated as irrelevant, whatever
            // their sources are.
            if (demand.InstallationBased || demand.Manual)
                return false;

            // Example: only an inventory source gives true; an inventory source plus any other
            // source gives false; no sources at all gives false.
            return demand.InventorySourceExists && !demand.NotInventorySourceExists;
        }

        /// <summary>
        /// Get demand to consolidate
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns></returns>
        public static IrrelevantConsolidationDemandInfo GetDemand(System.Guid demandObjId)
        {
            // Both subqueries compare against the same Inventory value, one testing for a match
            // and one for a difference, and each CASE yields 1 or 0 for the bool properties.
            DataTable table = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId,
                    String.Format(@"LicenseModel.InstallationBased as InstallationBased,
					Manual,
					CASE WHEN EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.[Expression-ObjectID] = base.[Expression-ObjectID] AND s.Source = {0})) THEN 1 ELSE 0 END AS InventorySourceExists,
					CASE WHEN EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.[Expression-ObjectID] = base.[Expression-ObjectID] AND s.Source <> {1})) THEN 1 ELSE 0 END AS NotInventorySourceExists",
                    (int)LicenseDemandSource.Inventory, (int)LicenseDemandSource.Inventory), 
                    String.Format("[Expression-ObjectID] = '{0}'", demandObjId));

            // No demand with that object id yields null.
            if (table.Rows.Count == 0)
                return null;

            // Only the first row is read, and its column aliases match the property names of the
            // info class.
            return EntityRowParser.DataRowEntityParser.Convert<IrrelevantConsolidationDemandInfo>(table.Rows[0]);
        }

        public class IrrelevantConsolidationDemandInfo
        {
            public bool InstallationBased { get; set; }

            public bool Manual { get; set; }

            public bool InventorySourceExists { get; set; }

            public bool NotInventorySourceExists { get; set; }
        }


    }
}
