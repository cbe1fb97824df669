using System;
using System.Text;
using Valnonex.Common;
using talnerex.SPS.DataLayer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using EntityRowParser = talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation
{
    /// <summary>
    /// Consolidate software demand as second copy
    /// </summary>
    /// <remarks>
    /// Suppose person A has 2 computers: a & b,
    /// A runs RDP to login computer a & b.
    /// Suppose Software software A installed on a & b.
    /// The sequence what the inventory runs might have impact on the consolidation behavior.
    ///  Scenico 1:    If inventoried a and then b
    /// •	Demand is created for Computer a
    /// •	Demand is created for Computer b, but is canceled as second copy right when 
    /// Demand of computer a can cover this Demend and Issue of a.
    /// Scenico 2:	If b inventoried first, and a latter.
    /// •	P1 Demand is created for Computer b
    /// •	Right after P1 runs inventory on device a. A new Demand (demand of  software A on computer a) is created.
    /// Now demand of a has BaseDemand filled, and is ready for consolidation.
    /// •	Right after P2 runs, right when licensing according to demand of device a 
    ///    (IssueTransaction) is created, P3 demand (of software A on computer b) 
    ///    gets consolidated and mark as "second copy" (BaseDemand filled) 
    ///    and its status is closed.
    ///if policxy = allow second copy	
    /// </remarks>
    internal class SecondCopyConsolidator
    {

        /// <summary>
        /// Consolidate a software demand as second copy.
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns>True if the demand is marked as second copy</returns>
        public static bool TryConsolidate(Guid demandObjId)
        {
            SecondCopyConsolidationDemandInfo demand = GetDemandInfo(demandObjId);
            // A missing demand, an anonymous one or one whose license model is for irrelevant
            // handling is never taken as a second copy.
            if (demand == null || demand.Anonymous || demand.ConsolidationType == DemandConsolidationType.ForIrrelevant)
                return false;

            Guid baseDemandId;

            // Second copy
            if (NeedConsolidation(demand, out baseDemandId))
            {
                // The base demand takes priority: once a base is found, the reverse check through
                // IsBaseDemand is skipped.
                LicenseDemandRepository.SetBaseDemand(demand.DemandId, baseDemandId);
                LogHelper.LogDebug(String.Format("Consolidate demand as second copy, Demand Id = {0}, Base demand Id = {1}", demand.DemandId, baseDemandId));
                return true;
            }

            Guid demandToBeConsolidated;
            // The demand had no base of its own, so check whether it should become the base for
            // another device demand of the same user.
            if (IsBaseDemand(demand, out demandToBeConsolidated))
            {
                // The other demand is closed as SecondCopy with this one as its base, yet the
                // method still returns false because this demand itself was not marked.
                DemandConsolidationManager.CloseConsolidatedDemands(demand.DemandId, 
                    String.Format("[Expression-ObjectID] = '{0}'", demandToBeConsolidated), 
                    LicenseDemandStateReason.SecondCopy);
                LogHelper.LogDebug(String.Format("Consolidate demand as second copy, Demand Id = {0}, Base demand Id = {1}", demandToBeConsolidated, demand.DemandId));
            }
            

            return false;
        }

        /// <summary>
        /// Check if an demand need consolidate as second copy
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns>True if the demand satisfies conditions mark as second copy</returns>
        public static bool NeedConsolidation(Guid demandObjId)
        {
            SecondCopyConsolidationDemandInfo demand = GetDemandInfo(demandObjId);
            if (demand == null || demand.Anonymous || demand.ConsolidationType == DemandConsolidationType.ForIrrelevant)
                return false;

            Guid baseDemandId;
            return NeedConsolidation(demand, out baseDemandId);
        }

        /// <summary>
        /// Check if an demand need consolidate as second copy
        /// </summary>
        /// <param name="demand"></param>
        /// <param name="baseDemandId"></param>
        /// <returns>True if the demand satisfies conditions mark as second copy</returns>
        public static bool NeedConsolidation(SecondCopyConsolidationDemandInfo demand,  out Guid baseDemandId)
        {
            baseDemandId = Guid.Empty;
            // Without a target there is nothing to match a base against, so such a demand is never
            // a second copy.
            if (demand.Target == Guid.Empty || demand.Anonymous || demand.PreventConsolidation ||
                demand.ConsolidationType == DemandConsolidationType.ForIrrelevant)
                return false;

            // the computer for the software is not assign to any user, meaing it could be a RDP user in a pool or from a cluster
            if (!demand.SecondCopyEntitled && !demand.RemoteUsageSourceExists)
            {
                // The flag is changed only on this in-memory copy: a demand without remote-usage
                // or remote-access sources is treated as entitled, even if its software is not.
                demand.SecondCopyEntitled = true;
            }

            if (!demand.SecondCopyEntitled)
                return false;

            // Only same-target and different-target license models take part in second-copy
            // consolidation.
            if (demand.ConsolidationType != DemandConsolidationType.ForSameTarget && demand.ConsolidationType != DemandConsolidationType.ForDifferentTarget)
                return false;

            // for the same target only device demands are consolidated as second copy
            if (demand.ConsolidationType == DemandConsolidationType.ForSameTarget
                && demand.SKUType != AssetType.AssetDevice)
            {
                return false;
            }

            string filter = GetBaseDemandForDuplicateWhereClause(demand);

            // TopClause 1 means that if several demands qualify, an arbitrary single one becomes
            // the base.
            FragmentRequestReport request = new FragmentRequestReport(DataSchemaHelper.LCMLicenseDemandClassBaseId, "ID, [Expression-ObjectID] AS ObjID");
            request.TopClause = 1;
            request.Where = filter;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            
            request.Load();
            System.Data.DataTable demandTable = request.DataSet.Tables[request.SelectTableName];
            if (demandTable.Rows.Count <= 0)
                return false;

            var row = demandTable.Rows[0];
            baseDemandId = ConvertHelper.ParseGuid(row["ID"]);
            return true;
        }

        /// <summary>
        /// Check whether the demand is base demand for consolidation.
        /// </summary>
        /// <param name="demand">The demand info to check</param>
        /// <param name="demandObjIdToBeConsolidated">The demand id that could be consolidated into the target base demand</param>
        /// <remarks>
        /// If we have a Notebook license issue and the user is consolidated demand and the reason is second-copy (the second demand was)
        /// closed with 75 as the base demand this consolidation should now be canceled.\r\n
        /// Now the base demand should be the former second demand (s) and conversely the demand becomes a consolidated demand.\r\n
        /// The issue should be cancelled as BetterOption consolidation. (Software and Software number are different)
        /// </remarks>
        private static bool IsBaseDemand(SecondCopyConsolidationDemandInfo demand, out Guid demandObjIdToBeConsolidated)
        {
            demandObjIdToBeConsolidated = Guid.Empty;
            // Only user-SKU demands under a same-target model that are not IgnoredForLicense can
            // take over as base from a device demand.
            if (demand.ConsolidationType != DemandConsolidationType.ForSameTarget ||
                demand.SKUType != AssetType.AssetUser || demand.State == LicenseDemandState.IgnoredForLicense)
                return false;

            string filter = GetDuplicateNotebookDemandsWhereClause(demand);

            FragmentRequestReport request = new FragmentRequestReport(DataSchemaHelper.LCMLicenseDemandClassBaseId, "[Expression-ObjectID] AS ObjID");
            request.TopClause = 1;
            request.Where = filter;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            
            request.Load();
            System.Data.DataTable demandTable = request.DataSet.Tables[request.SelectTableName];
            if (demandTable.Rows.Count <= 0)
                return false;

            var row = demandTable.Rows[0];
            // Unlike ParseGuid above, Guid.Parse throws when the value is not a GUID.
            demandObjIdToBeConsolidated = Guid.Parse(row["ObjID"].ToString());
            return true;
        }

        /// <summary>
        /// Get the filter expression to get the base demand for second copy.
        /// </summary>
        /// <param name="demand"></param>
        /// <returns></returns>
        private static string GetBaseDemandForDuplicateWhereClause(SecondCopyConsolidationDemandInfo demand)
        {
            StringBuilder sb = new StringBuilder();

            // Demand of same software or software suite that of same license model and belongs to same target
            sb.Append(String.Format("[Expression-objectID] <> '{0}' ", demand.DemandObjId));
            // The base must share the license model, so second copies are never linked across
            // different license models.
            sb.Append(String.Format("AND LicenseModel = '{0}' ", demand.LicenseModel));

            // filter to bind consolidated demand with its base demand as second copy.
            sb.Append(demand.ConsolidationType == DemandConsolidationType.ForSameTarget
                ? String.Format("AND (Software = '{0}' Or software.LicensesValidFor.Id = '{1}')", demand.Software, demand.Software) // or the second copy can consolidate to suite
                : String.Format("AND Software = '{0}'", demand.Software));

            // Demands already closed as SecondCopy or as IrrelevantSameTargetHandling are
            // excluded, so a second copy is never chained onto another second copy.
            sb.Append(String.Format(
                @"AND T(LCMLicenseDemandClassState).State IS NOT NULL 
					AND T(LCMLicenseDemandClassState).State > {0} 
					AND T(LCMLicenseDemandClassState).State <> {1} 
					AND T(LCMLicenseDemandClassState).Reason NOT IN ({2}, {3})",
                (int)LicenseDemandState.ReadyForLicense,
                (int)LicenseDemandState.IgnoredForLicense,
                (int)LicenseDemandStateReason.SecondCopy, (int)LicenseDemandStateReason.IrrelevantSameTargetHandling));

            switch (demand.ConsolidationType)
            {
                // This branch is never reached from NeedConsolidation, which returns early for
                // ForIrrelevant.
                case DemandConsolidationType.ForIrrelevant:
                    sb.Append(String.Format(" AND Target = '{0}'", demand.Target)); // same target which could be user or the computer for user assigned notebook
                    break;
                case DemandConsolidationType.ForSameTarget:
                    if (demand.SKUType == AssetType.AssetDevice)
                    {
                        // The base must be a user- or device-SKU asset assigned to the same user,
                        // and no other device demand of that user may already use it as its
                        // second-copy base, so each base takes at most one device copy.
                        sb.AppendFormat(
                            @" AND (Target.T(SPSComputerClassBase).T(SPSAssetClassBase).AssignedUser = '{0}' 
									AND Target.T(SPSAssetClassBase).SKU.Type IN ({1}, {2})
								AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.ID, 
									d.BaseDemand = base.[ID]
									AND d.T(LCMLicenseDemandClassState).Reason = {3}
									AND d.Target.T(SPSComputerClassBase).T(SPSAssetClassBase)[AssignedUser = '{0}' AND SKU.Type = {2}] )) 
								  )
								",
                            demand.AssignedUser, (int)AssetType.AssetUser, (int)AssetType.AssetDevice, (int)LicenseDemandStateReason.SecondCopy);
                    }
                    break;
                case DemandConsolidationType.ForDifferentTarget:
                    // For a user target the base is a demand on any computer assigned to that
                    // user.
                    if (demand.TargetTypeID == DataSchemaHelper.SPSUserTypeId) // user to consolidate 
                        sb.Append(String.Format(" AND Target in SUBQUERY(SPSComputerClassBase as comp, comp.T(LCMDemandEntityClassBase).ID, comp.T(SPSAssetClassBase).AssignedUser.T(LCMDemandEntityClassBase).ID = '{0}')", demand.Target));

                    // For a computer target the base is a demand on another computer of the same
                    // assigned user, or on that user directly.
                    if (demand.TargetTypeID == DataSchemaHelper.SPSComputerTypeId) // computer to consolidate
                        sb.Append(String.Format(" AND (Target.T(SPSComputerClassBase).T(SPSAssetClassBase).AssignedUser = '{0}' OR Target.T(SPSUserClassBase).ID = '{1}')", demand.AssignedUser, demand.AssignedUser));
                    break;
            }
            
            return sb.ToString();
        }

        private static string GetDuplicateNotebookDemandsWhereClause(SecondCopyConsolidationDemandInfo demand)
        {
            StringBuilder sb = new StringBuilder();

            // Demand of same software that of same license model and belongs to same target
            sb.AppendFormat("[Expression-objectID] <> '{0}' AND (Software = '{1}' Or Software.LicensesValidFrom.ID = '{1}')", demand.DemandObjId, demand.Software);
			// The preceding format string ends without a space, so "AND" here is glued to the
			// closing parenthesis; the query parser must accept that.
			sb.AppendFormat("AND LicenseModel = '{0}' ", demand.LicenseModel);

            sb.AppendFormat(
                @"AND T(LCMLicenseDemandClassState).State IS NOT NULL 
					AND T(LCMLicenseDemandClassState).State > {0} 
					AND T(LCMLicenseDemandClassState).State <> {1} 
					AND T(LCMLicenseDemandClassState).Reason Not IN ({2}, {3})",
                (int)LicenseDemandState.ReadyForLicense,
                (int)LicenseDemandState.IgnoredForLicense,
                (int)LicenseDemandStateReason.SecondCopy, (int)LicenseDemandStateReason.IrrelevantSameTargetHandling);

            // The candidate must be a device of the same user that has no second copy yet based on
            // this demand and that is entitled itself, either by the software flag or by having no
            // remote sources.
            sb.AppendFormat(
                @" AND (Target.T(SPSComputerClassBase).T(SPSAssetClassBase).AssignedUser = '{0}' 
						AND Target.T(SPSAssetClassBase).SKU.Type = {1}
						AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.ID, 
							d.BaseDemand.[Expression-objectID] = '{2}'
							AND d.T(LCMLicenseDemandClassState).Reason IN ({3}, {4})
							AND d.Target.T(SPSComputerClassBase).T(SPSAssetClassBase)[AssignedUser = '{0}' AND SKU.Type = {1}] )) 
						AND (Software.T(SPSApplicationUsageClassSettings).SecondCopyEntitled = 1
								OR NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as S, S.ID, S.[Expression-ObjectID] = base.[Expression-ObjectID] 
														   AND (S.SourceRemoteUsage is not null OR S.SourceRemoteAccess is not null ) ))) 
					  )",
                demand.AssignedUser, (int)AssetType.AssetDevice, demand.DemandObjId, (int)LicenseDemandStateReason.SecondCopy, (int)LicenseDemandStateReason.IrrelevantSameTargetHandling);

            return sb.ToString();
        }

        /// <summary>
        /// Get demand to consolidate
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns></returns>
        public static SecondCopyConsolidationDemandInfo GetDemandInfo(Guid demandObjId)
        {
            var table = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId,
                    @"
					ID as DemandId, Software, Target, LicenseModel,           
					LicenseModel.ConsolidationType as ConsolidationType,
					Target.T(SPSAssetClassBase).AssignedUser AS AssignedUser,
					Target.T(SPSAssetClassBase).SKU.Type as SKUType,
					Target.T(SPSCommonClassBase).TypeID AS TargetTypeID,
					Anonymous as Anonymous,
					PreventConsolidation As PreventConsolidation,
					T(LCMLicenseDemandClassState).State as State,
					Software.T(SPSApplicationUsageClassSettings).SecondCopyEntitled as SecondCopyEntitled,
					(case when ( exists( subquery(LCMLicenseDemandClassSource as S, S.ID, S.[Expression-ObjectID] = base.[Expression-ObjectID] 
								 AND (S.SourceRemoteUsage is not null OR S.SourceRemoteAccess is not null ) ) ) ) then 1 else 0 end )  as RemoteUsageSourceExists"
                   , String.Format("[Expression-ObjectID] = '{0}'", demandObjId)).Rows;
            if (table.Count == 0)
                return null;

            var demand =
                EntityRowParser.DataRowEntityParser.Convert<SecondCopyConsolidationDemandInfo>(table[0]);
            // DemandObjId is not part of the selected columns, so it is set from the argument
            // after the conversion.
            demand.DemandObjId = demandObjId;
            return demand;
        }


        public class SecondCopyConsolidationDemandInfo
        {

            public Guid DemandObjId { get; set; }

            public Guid DemandId { get; set; }

            public Guid Software { get; set; }

            public DemandConsolidationType ConsolidationType { get; set; }

            public Guid Target { get; set; }

            public Guid AssignedUser { get; set; }

            public Guid LicenseModel { get; set; }

            public AssetType SKUType { get; set; }

            public Guid TargetTypeID { get; set; }

            public bool SecondCopyEntitled { get; set; }

            public bool RemoteUsageSourceExists { get; set; }

            public bool Anonymous { get; set; }

            public bool PreventConsolidation { get; set; }
            public LicenseDemandState State { get; set; }
        }


    }
}
