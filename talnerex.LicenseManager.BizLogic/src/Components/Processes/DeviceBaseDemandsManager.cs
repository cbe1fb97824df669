/*
 * Creates and removes license demands that come from recovery objects, by following a license
 * requirement's target to a related device or user: a virtual machine's current or past host, the
 * computers assigned to a user, the host of a user's virtual machine, or the user assigned to a
 * computer. CreateDemands runs one batched loop per relation. Each loop calls a private query
 * builder that passes a filter expression to GetDemandSources, and the rows it returns go to
 * LicenseDemandManager.CreateDemands. After the loops it queues host-only consolidation work and
 * stamps the affected demands for a consolidation reset. RemoveInvalidDemands deletes
 * recovery-object source records whose relation no longer holds, then removes demands left without
 * sources.
 */
using Valnonex.Common;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.Processing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    /// <summary>
    /// Singleton manager whose base-class hooks with and without InventoryEventArgs all forward to
    /// the same two public operations and never read the arguments.
    /// </summary>
    public class DeviceBaseDemandsManager : DemandsManager<InventoryEventArgs>
    {
        /// <summary>
        /// Cast to int so that string.Format writes the number into the query text rather than the
        /// enum member's name.
        /// </summary>
        private const int LCMLicenseDemandClassState_stateReason_ExcessExpression = (int)LicenseDemandStateReason.ExcessExpression;

        /// <summary>
        /// Private so that the only instance is the one created by SingletonProvider.
        /// </summary>
        private DeviceBaseDemandsManager()
        {
        }

        /// <summary>
        /// Every access returns the same object held in the nested SingletonProvider field.
        /// </summary>
        public static DeviceBaseDemandsManager Instance
        {
            get { return SingletonProvider.Instance; }
        }

        protected override string CreateLockName
        {
            // The Windows named-object prefix Local\ scopes this name to the current session,
            // unlike the Global\ prefix that RemoveLockName uses.
            get { return "Local\\5D122F77-F671-4940-83C9-51ADEE7B64CD"; }
        }

        protected override string RemoveLockName
        {
            get { return "Global\\22B00CC8-BC22-469A-9889-CFCC29ED30C2"; }
        }

        /// <summary>
        /// The event arguments are ignored; an inventory-triggered run does the same full removal
        /// as the parameterless overload.
        /// </summary>
        protected override void RemoveInvalidDemandsProcess(InventoryEventArgs args)
        {
            RemoveInvalidDemands();
        }

        protected override void CreateDemandsProcess(InventoryEventArgs args)
        {
            CreateDemands();
        }

        protected override void RemoveInvalidDemandsProcess()
        {
            RemoveInvalidDemands();
        }

        protected override void CreateDemandsProcess()
        {
            CreateDemands();
        }

        /// <summary>
        /// Runs five query-and-create loops in a fixed order, collecting the created demand ids
        /// only to log their total at the end.
        /// </summary>
        public void CreateDemands()
        {
            // When the base class reports the reconciliation workflow, nothing here runs: no
            // demands, no queued consolidation work and no reset.
            if (UseComplianceReconciliationWorkflow)
                return;

            var createdDemands = new List<Guid>();
            // Shared filter for all five queries: requirements must not prevent consolidation,
            // must not be manual, and must have a state above Invalid. Excluded or NotNeeded
            // requirements are kept only when their reason is ExcessExpression. For example, a
            // NotNeeded requirement with reason ExcessExpression passes, while a NotNeeded one
            // with any other reason does not.
            string additionalWhere = string.Format(@"ISNULL(PreventConsolidation, 0) = 0 AND ISNULL(Manual, 0) = 0 
						AND T(LCMLicenseDemandClassState)[State > {0} 
                                AND (State NOT IN ({1}, {2}) 
                                        OR Reason = {3})] ",
                (int)LicenseDemandState.Invalid, (int)LicenseDemandState.Excluded, (int)LicenseDemandState.NotNeeded, LCMLicenseDemandClassState_stateReason_ExcessExpression);

            //根据虚拟机分配的宿机创建需求
            int batchCounter = 1;
            // Row count of the latest batch; each loop ends on the first empty batch.
            int count;

            // Each query is capped at BatchSize rows, so the loop keeps asking until nothing is
            // returned. A row drops out of later batches once a source record links its
            // requirement to that target, which the query's NOT EXISTS clause checks.
            do
            {
                LicenseDemandInfoCollection demandSources = GetDemandSourcesByVirtualMachinesHost(additionalWhere);
                count = demandSources.Count;

                if (count > 0)
                {
                    LogHelper.LogInfo($"Batch #{batchCounter}: {count} License Requirements records with Virtual Machine target were found for creating demands.");

                    createdDemands.AddRange(LicenseDemandManager.Instance.CreateDemands(demandSources));

                    batchCounter ++;
                }
            }
            while (count > 0);

            //根据虚拟机的宿机历史创建需求
            batchCounter = 1;
            // Second pass uses the host recorded in host history rather than the current host. Its
            // rows carry ScanDate, which becomes the demand source's CreateDate.
            do
            {
                LicenseDemandInfoCollection demandSources = GetDemandSourcesByVirtualMachinesHostHistory(additionalWhere);
                count = demandSources.Count;

                if (count > 0)
                {
                    LogHelper.LogInfo($"Batch #{batchCounter}: {count} License Requirements records with Virtual Machine by Host History target were found for creating demands.");

                    createdDemands.AddRange(LicenseDemandManager.Instance.CreateDemands(demandSources));

                    batchCounter++;
                }
            }
            while (count > 0);


            //根据用户间接创建需求
            batchCounter = 1;
            // Third pass follows a user requirement to each computer assigned to that user.
            do
            {
                LicenseDemandInfoCollection demandSources = GetDemandSourcesByAssetPrincipalUsers(additionalWhere);
                count = demandSources.Count;

                if (count > 0)
                {
                    LogHelper.LogInfo($"Batch #{batchCounter}: {count} License Requirements records with User target were found for creating demands.");

                    createdDemands.AddRange(LicenseDemandManager.Instance.CreateDemands(demandSources));

                    batchCounter++;
                }
            }
            while (count > 0);


            batchCounter = 1;
            // Fourth pass follows a user requirement to the physical host of the user's assigned
            // virtual machine.
            do
            {
                LicenseDemandInfoCollection demandSources = GetDemandSourcesByPrincipalUsersOfVM(additionalWhere);
                count = demandSources.Count;

                if (count > 0)
                {
                    LogHelper.LogInfo($"Batch #{batchCounter}: {count} License Requirements records with User target were found for creating demands.");

                    createdDemands.AddRange(LicenseDemandManager.Instance.CreateDemands(demandSources));

                    batchCounter++;
                }
            }
            while (count > 0);


            batchCounter = 1;
            // Fifth pass follows a computer requirement to the user assigned to that computer.
            do
            {
                LicenseDemandInfoCollection demandSources = GetDemandSourcesByNamedUser(additionalWhere);
                count = demandSources.Count;

                if (count > 0)
                {
                    LogHelper.LogInfo($"Batch #{batchCounter}: {count} License Requirements records with Computer target and Operating System were found for creating demands.");

                    createdDemands.AddRange(LicenseDemandManager.Instance.CreateDemands(demandSources));

                    batchCounter++;
                }
            }
            while (count > 0);


            // Queued after all passes with an empty Guid array, whether or not any demand was
            // created.
            BizLogicProcessManager.Instance.Add(new BatchWorkItem(new ConsolidateDemandForHostOnlyWork(new Guid[0])));


            //重置各种类型需求的合并状态
            ResetBaseDamandsForConsumerConsolidation();


            // The logged total counts ids returned over every batch of all five passes.
            LogHelper.LogInfo($"{createdDemands.Count} demands were created from License Requirements.");
        }

        /// <summary>
        /// Marks the demands to reset by writing a registered process id into their SourceProcess
        /// column, then hands that id to LicenseDemandManager so it can act on exactly the marked
        /// rows.
        /// </summary>
        private void ResetBaseDamandsForConsumerConsolidation()
        {
            // The registration stays active when the method succeeds; it is undone here only in
            // the catch block.
            Guid processId = ProcessSessionManager.RegisterProcess();
            try
            {
                // Selects consolidatable demands that have a RecoveryObjects source record. The
                // state test mirrors the creation filter in reverse: NotNeeded with reason
                // ExcessExpression is skipped here, while other NotNeeded states stay in.
                string where = string.Format(
                    @"State > {0} AND State <> {1} AND NOT(State = {2} AND Reason = {3}) AND ISNULL(T(LCMLicenseDemandClassBase).PreventConsolidation, 0) = 0
						  AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceDemand = base.ID AND s.Source = {4}))",
                    (int)LicenseDemandState.Invalid,
                    (int)LicenseDemandState.Excluded,
                    (int)LicenseDemandState.NotNeeded,
                    LCMLicenseDemandClassState_stateReason_ExcessExpression,
                    (int)LicenseDemandSource.RecoveryObjects);

                // Update query that sets SourceProcess to the quoted process id literal for every
                // row matching the filter.
                UpdateQueryCommand queryCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
                    "SourceProcess", string.Format("'{0}' as SourceProcess", processId), where);

                // Must run before ResetDemandsConsolidation, which receives only the process id
                // and so depends on the column already being written.
                queryCommand.Execute();

                LicenseDemandManager.Instance.ResetDemandsConsolidation(processId);
            }
            catch
            {
                // Unregisters the process id so that a failed update or reset leaves no registered
                // session behind, then rethrows the original exception.
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }
        }

        /// <summary>
        /// Maps a virtual machine requirement to the destination host of its host-history entries,
        /// taking cost center, location and org unit from that host.
        /// </summary>
        private LicenseDemandInfoCollection GetDemandSourcesByVirtualMachinesHostHistory(string additionalWhereClause)
        {

            // ScanDate is included only in this query. GetDemandSources checks for the column and
            // uses it for CreateDate and for keeping the latest of duplicate rows.
            string additionalColumns = @"Target.T(SPSComputerClassHostHistory).DestinationHost.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSComputerClassHostHistory).DestinationHost.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSComputerClassHostHistory).DestinationHost.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSComputerClassHostHistory).DestinationHost.T(SPSCommonClassBase).OU as OrgUnit,
				Target.T(SPSComputerClassHostHistory).ScanDate as ScanDate";




            // A history entry counts only while it is younger than the software's
            // EntitlementPeriod in days. For example, with a period of 90, an entry scanned 30
            // days ago qualifies, and one scanned 90 days ago does not because DATEDIFF gives 90,
            // which is not below 90. The destination host must differ from the machine itself and
            // must not already be a target of a source record for this requirement.
            string whereExpression = string.Format(@"{0}
				   AND Target.T(SPSComputerClassBase).Host IS NOT NULL 
				   AND Target.T(SPSComputerClassHostHistory).DestinationHost.[Expression-ObjectID] <> Target.[Expression-ObjectID]
				   AND LicenseModel.ConsolidationType IN ({1}, {2}) 
				   AND Target.UsedInTypeSPSComputerType IS NOT NULL
				   AND Target.T(SPSComputerClassHostHistory).DestinationHost.T(SPSCommonClassBase).State IN " + RelevantStatuses + @" 	
				   AND DATEDIFF(day, Target.T(SPSComputerClassHostHistory).ScanDate, getdate()) < Software.EntitlementPeriod 
				   AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceDemand = base.ID 
				   AND s.T(LCMLicenseDemandClassBase).Target = base.Target.T(SPSComputerClassHostHistory).DestinationHost.T(LCMDemandEntityClassBase).ID)) 
				   AND ISNULL(Software.T(SPSCommonClassBase).State, 160) IN " + RelevantForSoftwareStatuses,
               additionalWhereClause,
               (int)LicenseModel.ConsolidationTypes.Constant,
               (int)LicenseModel.ConsolidationTypes.Core);
            return GetDemandSources(additionalColumns, whereExpression);
        }

        /// <summary>
        /// Maps a virtual machine requirement with Constant or Core consolidation to its current
        /// host, which must differ from the machine itself and have a relevant state.
        /// </summary>
        private LicenseDemandInfoCollection GetDemandSourcesByVirtualMachinesHost(string additionalWhereClause)
        {

            string additionalColumns = @"Target.T(SPSComputerClassBase).Host.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).OU as OrgUnit";




            // The inner string.Format runs first and replaces its {0},{1} with the Used and
            // PartialUsed license states. The outer format then fills {0} to {5}. The clause skips
            // a requirement when a license restricted to the machine covers the software, directly
            // or through allowed downgrades, is Used or PartialUsed, and still has a free count
            // above zero. ExcludingConditionAsql is filled with the software and host expressions.
            string whereExpression = string.Format(@"{0}
				   AND Target.T(SPSComputerClassBase).Host IS NOT NULL 
				   AND Target.T(SPSComputerClassBase).Host.[Expression-ObjectID] <> Target.[Expression-ObjectID]
				   AND LicenseModel.ConsolidationType IN ({1}, {2}) 
				   AND T(LCMLicenseDemandClassState).State NOT IN ({4}, {5}) 
				   AND Target.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).State IN " + RelevantStatuses + @" 	
				   AND NOT " + string.Format(ExcludingConditionAsql, "base.Software.[Expression-ObjectID]", "base.Target.T(SPSComputerClassBase).Host.[Expression-ObjectID]") + @" AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceDemand = base.ID AND s.Source = {3} " +
                   string.Format(@"AND s.T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID] = base.Target.T(SPSComputerClassBase).Host.[Expression-ObjectID] ))
                   AND NOT EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as dr, dr.id, 
                                            dr.Licenses = base.Target
                                            AND (dr.RestrictedOnDevices.Software = base.Software OR (dr.RestrictedOnDevices.AllowDowngrades = 1 AND dr.RestrictedOnDevices.Software.LicensesValidFor.ID = base.Software))
											AND dr.RestrictedOnDevices.T(SPSAssetClassLicenseState).State IN ({0},{1})
											AND dr.RestrictedOnDevices.T(SPSAssetClassLicenseState).FreeCount > 0
                   )) 
				   AND ISNULL(Software.T(SPSCommonClassBase).State, 160) IN	", LicenseResource.LicenseStates.Used, LicenseResource.LicenseStates.PartialUsed) + RelevantForSoftwareStatuses,
               additionalWhereClause,
               (int)LicenseModel.ConsolidationTypes.Constant,
               (int)LicenseModel.ConsolidationTypes.Core,
               (int)LicenseDemandSource.RecoveryObjects,
               (int)LicenseDemandState.Certificated,
               (int)LicenseDemandState.Excluded);
            return GetDemandSources(additionalColumns, whereExpression);
        }

        /// <summary>
        /// Maps a user requirement to each computer assigned to that user, copying the computer's
        /// cost center, location and org unit.
        /// </summary>
        private LicenseDemandInfoCollection GetDemandSourcesByAssetPrincipalUsers(string additionalWhereClause)
        {
            string additionalColumns = @"Target.T(SPSUserClassBase).AssignedAssets.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSUserClassBase).AssignedAssets.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSUserClassBase).AssignedAssets.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSUserClassBase).AssignedAssets.T(SPSCommonClassBase).OU as OrgUnit";
            // An assigned computer qualifies if it is not a virtual machine (Host IS NULL), or in
            // any case when the model is UserConstant. It must also be in a relevant state, not
            // excluded for the software, and not yet the target of a RecoveryObjects source record
            // for this requirement.
            string whereExpression = string.Format(@"{0}
					AND LicenseModel.ConsolidationType IN ({1}, {2}, {3})
					AND Target.UsedInTypeSPSUserType IS NOT NULL
					AND EXISTS(SUBQUERY(SPSComputerClassBase as comp, comp.id, 
							comp.[Expression-ObjectID] = base.Target.T(SPSUserClassBase).AssignedAssets.[Expression-ObjectID]
							AND (comp.UsedInTypeSPSComputerType IS NOT NULL AND (comp.Host IS NULL OR base.LicenseModel.ConsolidationType = {3}))
							AND comp.T(SPSCommonClassBase).State IN " + RelevantStatuses + @"
							AND NOT " + string.Format(ExcludingConditionAsql, "base.Software.[Expression-ObjectID]", "comp.[Expression-ObjectID]") + @"	
							AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceDemand = base.ID AND s.Source = {4} 
									AND s.T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID] = comp.[Expression-ObjectID] 
							))
				   )) 
				   AND ISNULL(Software.T(SPSCommonClassBase).State, 160) IN	" + RelevantForSoftwareStatuses,
            additionalWhereClause,
  (int)LicenseModel.ConsolidationTypes.Constant,
  (int)LicenseModel.ConsolidationTypes.Core,
  (int)LicenseModel.ConsolidationTypes.UserConstant,
  (int)LicenseDemandSource.RecoveryObjects
               );
            return GetDemandSources(additionalColumns, whereExpression);
        }

        /// <summary>
        /// Maps a user requirement to the host of each virtual machine assigned to the user, for
        /// Constant or Core models only.
        /// </summary>
        private LicenseDemandInfoCollection GetDemandSourcesByPrincipalUsersOfVM(string additionalWhereClause)
        {
            string additionalColumns = @"Target.T(SPSUserClassBase).AssignedAssets.T(SPSComputerClassBase).Host.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSUserClassBase).AssignedAssets.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSUserClassBase).AssignedAssets.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSUserClassBase).AssignedAssets.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).OU as OrgUnit";
            // The subquery requires that host to have no host of its own, so only a top-level
            // machine becomes the target.
            string whereExpression = string.Format(@"{0}
					AND LicenseModel.ConsolidationType IN ({1}, {2})
					AND EXISTS(SUBQUERY(SPSComputerClassBase as comp, comp.id, 
							comp.Host IS NULL
							AND comp.[Expression-ObjectID] = base.Target.T(SPSUserClassBase).AssignedAssets.T(SPSComputerClassBase).Host.[Expression-ObjectID]
							AND comp.T(SPSCommonClassBase).State IN " + RelevantStatuses + @"
							AND NOT " + string.Format(ExcludingConditionAsql, "base.Software.[Expression-ObjectID]", "comp.[Expression-ObjectID]") + @"				
							AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceDemand = base.ID AND s.Source = {3} 
									AND s.T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID] = comp.[Expression-ObjectID] 
							))
				   )) 
				   AND ISNULL(Software.T(SPSCommonClassBase).State, 160) IN	" + RelevantForSoftwareStatuses,
           additionalWhereClause,
  (int)LicenseModel.ConsolidationTypes.Constant,
  (int)LicenseModel.ConsolidationTypes.Core,
  (int)LicenseDemandSource.RecoveryObjects
  );
            return GetDemandSources(additionalColumns, whereExpression);
        }

        /// <summary>
        /// Maps a computer requirement whose model consolidates by User to the computer's assigned
        /// user.
        /// </summary>
        private LicenseDemandInfoCollection GetDemandSourcesByNamedUser(string additionalWhereClause)
        {
            string additionalColumns = @"Target.T(SPSAssetClassBase).AssignedUser.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).OU as OrgUnit";
            // The assigned user must exist and have a state in
            // RelevantForCompliancePersonStatuses. The requirement must not already have a
            // RecoveryObjects source record targeting that user.
            string whereExpression = string.Format(@"{0}
				   AND LicenseModel.ConsolidationType = {1}  			  
				   AND Target[UsedInTypeSPSComputerType IS NOT NULL
								AND T(SPSAssetClassBase).AssignedUser IS NOT NULL 
								AND T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).State IN " + RelevantForCompliancePersonStatuses + @"] 
				   AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceDemand = base.ID 
AND s.Source = {2} AND s.T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID] = base.Target.T(SPSAssetClassBase).AssignedUser.[Expression-ObjectID] )) 
				   AND ISNULL(Software.T(SPSCommonClassBase).State, 160) IN	" + RelevantForSoftwareStatuses,
            additionalWhereClause,
  (int)LicenseModel.ConsolidationTypes.User,
  (int)LicenseDemandSource.RecoveryObjects
  );
            return GetDemandSources(additionalColumns, whereExpression);
        }

        /// <summary>
        /// Runs one report over license requirements, limited to BatchSize rows, and turns each row
        /// into a LicenseDemandInfo. Rows that repeat a requirement and target pair are merged.
        /// </summary>
        private static LicenseDemandInfoCollection GetDemandSources(string additionalColumns, string whereExpression)
        {
            // Columns common to every pass. Each caller must add TargetID, CostCenter, Location
            // and OrgUnit, because the row loop reads them by name and DataRow's indexer throws
            // for a missing column.
            string selectList = @"ID as SourceID,
				Software as SoftwareID,
				LicenseModel as LicenseModel,
				[Language] as [Language],
				LicenseModel.CountExpression as CountExpression, 
				[Count] as BaseDemandCount,
				RecalculateCountAutomatically As RecalculateCountAutomatically";

            if (!string.IsNullOrEmpty(additionalColumns))
            {
                selectList = selectList + ", " + additionalColumns;
            }


            FragmentRequestReport request = new FragmentRequestReport(DataSchemaHelper.LCMLicenseDemandClassBaseId, selectList);
            // This limit is what makes the CreateDemands loops work in batches.
            request.TopClause = BatchSize;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Where = whereExpression;

            request.Load();

            LicenseDemandInfoCollection infoDictionary = new LicenseDemandInfoCollection();
            // All rows are read from the table named by the request's SelectTableName.
            DataTable table = request.DataSet.Tables[request.SelectTableName];

            foreach (DataRow newRow in table.Rows)
            {
                LicenseDemandInfo info = new LicenseDemandInfo();


                // Null or unparsable ids fall back to Guid.Empty rather than failing the batch.
                info.CostCenter = ConvertHelper.ParseGuid(newRow["CostCenter"], Guid.Empty);
                info.Location = ConvertHelper.ParseGuid(newRow["Location"], Guid.Empty);
                info.OU = ConvertHelper.ParseGuid(newRow["OrgUnit"], Guid.Empty);
                info.Target = ConvertHelper.ParseGuid(newRow["TargetID"], Guid.Empty);

                info.SourceID = ConvertHelper.ParseGuid(newRow["SourceID"], Guid.Empty);
                info.Software = ConvertHelper.ParseGuid(newRow["SoftwareID"], Guid.Empty);
                info.LicenseModel = ConvertHelper.ParseGuid(newRow["LicenseModel"], Guid.Empty);
                info.Language = ConvertHelper.ParseInt(newRow["Language"], 0);
                // Every info built here is tagged RecoveryObjects, which is the source value the
                // query builders' NOT EXISTS clauses and RemoveInvalidDemands look for.
                info.Source = LicenseDemandSource.RecoveryObjects;
                info.CountExpression = ConvertHelper.ParseString(newRow["CountExpression"], string.Empty);
                info.Count = ConvertHelper.ParseInt(newRow["BaseDemandCount"], 0);
                // A missing value defaults to recalculating the count automatically.
                info.RecalculateCountAutomatically = ConvertHelper.ParseBool(newRow["RecalculateCountAutomatically"], true);
                // Only the host-history query supplies ScanDate, so CreateDate stays unset for the
                // other passes.
                if (table.Columns.Contains("ScanDate"))
                {
                    info.CreateDate = ConvertHelper.ParseDateTime(newRow["ScanDate"], DateTime.MinValue);
                }

                // Linear search for an earlier row with the same SourceID and Target. One host can
                // appear in several history entries. For example, scans dated the 3rd and then the
                // 9th give one info whose CreateDate ends as the 9th, while an older later row
                // leaves it unchanged.
                bool needAdd = true;
                foreach (LicenseDemandInfo item in infoDictionary.Values)
                {
                    if (item.SourceID == info.SourceID && item.Target == info.Target)
                    {
                        // A later row replaces the stored date only if it has a real date and that
                        // date is newer.
                        if (info.CreateDate != DateTime.MinValue && item.CreateDate < info.CreateDate)
                        {
                            item.CreateDate = info.CreateDate;
                        }

                        needAdd = false;
                        break;
                    }
                }

                if (needAdd)
                {
                    // Keyed by LicenseDemandInfo.ID, which is set inside LicenseDemandInfo and
                    // never here.
                    infoDictionary.Add(info.ID, info);
                }
            }

            return infoDictionary;
        }

        /// <summary>
        /// Deletes RecoveryObjects source records in two queries, then removes demands that the
        /// deletion left without sources.
        /// </summary>
        public void RemoveInvalidDemands()
        {
            // A record is deleted only when both groups hold. First, the entitlement window is
            // over, or there is no period or CreateDate, or the target is its own host. Second,
            // any one mismatch is true: the requirement now prevents consolidation or is manual;
            // the consolidation type or software differs (unless the software changed flag is
            // set); or the device or user relation that created the record no longer matches. The
            // device-to-host branch also deletes when a Used or PartialUsed license restricted to
            // the device covers the software.
            string sourceQuery = string.Format(@"Source = {0} 
					AND T(LCMLicenseDemandClassBase)[Software.EntitlementPeriod IS NULL 
											OR CreateDate IS NULL 
											OR DATEDIFF(day, CreateDate, getdate()) >= Software.EntitlementPeriod
											OR Target.T(SPSComputerClassBase).Host.[ID] = Target.T(SPSComputerClassBase).[ID]
											]
					AND (
							ISNULL(SourceDemand.PreventConsolidation, 0) = 1 
							OR ISNULL(SourceDemand.Manual, 0) = 1 
							OR T(LCMLicenseDemandClassBase).LicenseModel.ConsolidationType <> SourceDemand.LicenseModel.ConsolidationType
							OR (ISNULL(T(LCMLicenseDemandClassBase).SoftwareChanged, 0) = 0 AND SourceDemand.Software <> T(LCMLicenseDemandClassBase).Software)
							OR 
							(
								SourceDemand.Target.UsedInTypeSPSComputerType IS NOT NULL 
								AND T(LCMLicenseDemandClassBase).Target.UsedInTypeSPSComputerType IS NOT NULL 
								AND (
										SourceDemand.Target.T(SPSComputerClassBase).Host IS NULL
										OR T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID] <> SourceDemand.Target.T(SPSComputerClassBase).Host.[Expression-ObjectID]
										OR SourceDemand.Target.T(SPSComputerClassBase).Host.[ID] = SourceDemand.Target.T(SPSComputerClassBase).[ID]
										OR SourceDemand.LicenseModel.ConsolidationType NOT IN ({1}, {2})
                                        OR EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as dr, dr.id, 
                                                dr.Licenses = base.SourceDemand.T(LCMLicenseDemandClassBase).Target
												AND (dr.RestrictedOnDevices.Software = base.SourceDemand.Software OR (dr.RestrictedOnDevices.AllowDowngrades = 1 AND dr.RestrictedOnDevices.Software.LicensesValidFor.ID = base.SourceDemand.Software))
												AND dr.RestrictedOnDevices.T(SPSAssetClassLicenseState).State IN ({5},{6})
										))
						            ) 
							)
							OR 
							(
								SourceDemand.Target.UsedInTypeSPSComputerType IS NOT NULL
								AND T(LCMLicenseDemandClassBase).Target.UsedInTypeSPSUserType IS NOT NULL		
								AND (
										SourceDemand.Target.T(SPSAssetClassBase).AssignedUser IS NULL 
										OR T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID] <> SourceDemand.Target.T(SPSAssetClassBase).AssignedUser.[Expression-ObjectID]
										OR SourceDemand.LicenseModel.ConsolidationType <> {3}
								)
							) 
							OR 
							(
								SourceDemand.Target.UsedInTypeSPSUserType IS NOT NULL 
								AND T(LCMLicenseDemandClassBase)[Target.UsedInTypeSPSComputerType IS NOT NULL AND ((LicenseModel.ConsolidationType IN ({1}, {2}) AND Target.T(SPSComputerClassBase).Host IS NULL) OR LicenseModel.ConsolidationType = {4})]
								AND (
										(
											(
												T(LCMLicenseDemandClassBase).Target.T(SPSAssetClassBase).AssignedUser IS NULL
												OR T(LCMLicenseDemandClassBase).Target.T(SPSAssetClassBase).AssignedUser.[Expression-ObjectID] <> SourceDemand.Target.[Expression-ObjectID]
											)
											AND NOT EXISTS(Subquery(SPSComputerClassBase As vc, vc.ID, vc.Host = base.T(LCMLicenseDemandClassBase).Target.T(SPSComputerClassBase).ID 
												AND vc.T(SPSAssetClassBase).AssignedUser IS NOT NULL AND vc.T(SPSAssetClassBase).AssignedUser.[Expression-ObjectID] = base.SourceDemand.Target.[Expression-ObjectID]))
										)
										OR SourceDemand.LicenseModel.ConsolidationType NOT IN ({1}, {2}, {4})
								)
							) 
							OR 
							(
								SourceDemand.Target.UsedInTypeSPSUserType IS NOT NULL 
								AND T(LCMLicenseDemandClassBase)[Target.UsedInTypeSPSComputerType IS NOT NULL AND (LicenseModel.ConsolidationType IN ({1}, {2}) AND Target.T(SPSComputerClassBase).Host IS NOT NULL)]
							) 
						)",
                (int)LicenseDemandSource.RecoveryObjects,
                (int)LicenseModel.ConsolidationTypes.Constant,
                (int)LicenseModel.ConsolidationTypes.Core,
                (int)LicenseModel.ConsolidationTypes.User,
                (int)LicenseModel.ConsolidationTypes.UserConstant,
                LicenseResource.LicenseStates.Used,
                LicenseResource.LicenseStates.PartialUsed);
            // The first command targets the LCMLicenseDemandClassSource records selected above.
            DeleteQueryCommand deleteCommand = new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId, sourceQuery);
            // Second filter: RecoveryObjects source records whose source demand is not in state
            // NotNeeded with reason ExcessExpression.
            sourceQuery = string.Format(@"Source = {0} 
					AND NOT SourceDemand.T(LCMLicenseDemandClassState)[
                        State = {1} AND Reason = {2}]",
              (int)LicenseDemandSource.RecoveryObjects, (int)LicenseDemandState.NotNeeded, LCMLicenseDemandClassState_stateReason_ExcessExpression);
            // Attached to the first command through Add, so the single Execute below runs both.
            deleteCommand.Add(new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId, sourceQuery));

            // Must run before the cleanup call so that the cleanup sees the deleted source
            // records.
            deleteCommand.Execute();

            // Runs after the deletes have executed, so it works on the remaining source records.
            RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();

        }

        /// <summary>
        /// Holds the single instance. The CLR runs the static field initializer once, so every
        /// caller of Instance gets the same object.
        /// </summary>
        private static class SingletonProvider
        {
            public static readonly DeviceBaseDemandsManager Instance = new DeviceBaseDemandsManager();
        }
    }
}
