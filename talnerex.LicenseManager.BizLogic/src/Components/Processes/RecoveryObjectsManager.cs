/*
 * Repairs license demands, licenses and related inventory rows after deletions or inconsistent
 * states, and triggers their recalculation. Most work is done by composing set-based update and
 * delete commands for the data layer. A common pattern runs through the methods: register a
 * process session id, stamp the matching state rows' SourceProcess with it, chain further commands
 * that act on rows carrying that stamp, execute them, then pass the same id to the process
 * manager's activation calls. The session is unregistered here only when building or running the
 * commands throws. PerformAction and ReactivateObjectsInWrongState run several steps in a fixed
 * order. Statistics recalculation is serialized across processes through a named mutex.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Valnonex.DataLayer.Common;
using Valnonex.Hosting.Contracts;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.Utility.Helper;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.StateManager;
using DataLayer = talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    /// <summary>
    /// Single shared instance reached through Instance. Apart from the optional process-manager
    /// override, it holds no state of its own; every method works through static managers and the
    /// database.
    /// </summary>
    public class RecoveryObjectsManager
    {
        /// <summary>
        /// Name of the system-wide mutex used by RecalculateLCMObjectStatistics. The "Global\"
        /// prefix places a named mutex in the machine-wide namespace, so processes in different
        /// sessions contend for the same lock.
        /// </summary>
        public static string GlodalSyncRecalculateStatisticsName = @"Global\00815A6F-874D-4B84-9A64-3167BCF33980";

        /// <summary>
        /// Holder for the singleton. The runtime's type initializer creates the instance exactly
        /// once, even when several threads read Instance for the first time at the same moment.
        /// </summary>
        private static class SingletonProvider
        {
            internal static readonly RecoveryObjectsManager _instance = new RecoveryObjectsManager();
        }

        /// <summary>
        /// Private so that only SingletonProvider can construct the instance.
        /// </summary>
        private RecoveryObjectsManager()
        {
        }

        public static RecoveryObjectsManager Instance
        {
            get
            {
                return SingletonProvider._instance;
            }
        }

        #region Filters for object selection

        // Status filter that is used for object selection base on apporopriate management objet state settings
        private string RelevantForCompliancePersonStatuses
        {
            // Read from configuration on every access rather than cached. The text is pasted
            // straight after NOT IN in RemoveInconsistentDemands, and no parentheses are added
            // around it there.
            get { return GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses.InList(); }
        }

        /// <summary>
        /// Asset statuses from the asset-management configuration, used the same way for asset
        /// targets in RemoveInconsistentDemands.
        /// </summary>
        private string RelevantStatuses
        {
            get { return GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses.InList(); }
        }

        /// <summary>
        /// Software statuses, used by RemoveInconsistentDemands to drop demands whose software
        /// state is not in this list.
        /// </summary>
        private string RelevantForSoftwareStatuses
        {
            get { return GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForSoftwareStatuses.InList(); }
        }

        #endregion

        #region Properies

        /// <summary>
        /// Optional override for the process manager. Null means the global
        /// BizLogicProcessManager.Instance is used.
        /// </summary>
        private IBizlogicProcessManager _processManager;

        /// <summary>
        /// Every activation in this class goes through this property, so assigning a substitute
        /// redirects all of them. Assigning null restores the global manager, because the getter
        /// falls back on each read.
        /// </summary>
        public virtual IBizlogicProcessManager BizlogicProcessManager
        {
            get
            {
                return _processManager ?? BizLogicProcessManager.Instance;
            }

            set
            {
                _processManager = value;
            }
        }

        #endregion

        /// <summary>
        /// Each flag is tested on its own, so one call can run several branches, always in this
        /// order. For example, Action = RecoverDeletedObjects | Remove runs
        /// PostProcessDeletedObjects, then RecalculateLCMObjectStatistics, then
        /// RemoveInvalidDemands.
        /// </summary>
        public void PerformAction(RecoveryObjectsEventArgs args)
        {
            if ((args.Action & RecoveryAction.RecoverDeletedObjects) == RecoveryAction.RecoverDeletedObjects)
            {
                this.PostProcessDeletedObjects(args.Target);
                // Runs after all post-processing so the recalculated counts include its changes.
                // It returns early when long-running processes are disabled or another process
                // holds the mutex.
                this.RecalculateLCMObjectStatistics();
            }

            if ((args.Action & RecoveryAction.ReactivateObjectsInWrongState) == RecoveryAction.ReactivateObjectsInWrongState)
            {
                this.ReactivateObjectsInWrongState();
            }

            if ((args.Action & RecoveryAction.Remove) == RecoveryAction.Remove)
            {
                // Wrapped in ProcessExecutionContext.Execute, unlike the direct call to
                // ReactivateObjectsInWrongState above.
                ProcessExecutionContext.Instance.Execute(this.RemoveInvalidDemands);
            }
        }

        /// <summary>
        /// RecoveryTarget is used as a flag set. Each selected area runs through
        /// ProcessExecutionContext.Execute in the fixed order demands, licenses, software, targets.
        /// </summary>
        public void PostProcessDeletedObjects(RecoveryTarget target)
        {
            if ((target & RecoveryTarget.Demands) == RecoveryTarget.Demands)
            {
                ProcessExecutionContext.Instance.Execute(this.PostProcessDeletedDemands);
            }

            if ((target & RecoveryTarget.Licenses) == RecoveryTarget.Licenses)
            {
                ProcessExecutionContext.Instance.Execute(this.PostProcessDeletedLicenses);
            }

            if ((target & RecoveryTarget.Software) == RecoveryTarget.Software)
            {
                ProcessExecutionContext.Instance.Execute(this.PostProcessDeletedSoftware);
            }

            if ((target & RecoveryTarget.Targets) == RecoveryTarget.Targets)
            {
                ProcessExecutionContext.Instance.Execute(this.PostProcessDeletedTargets);
            }
        }

        /// <summary>
        /// Builds one chained command and executes it once. The steps are: delete inventory-based
        /// demand sources that are expired, unlink application access and usage rows from
        /// long-uninstalled inventory applications, unlink usage rows whose fingerprint reports as
        /// different software, and delete uninstalled inventory applications that no demand source
        /// still references.
        /// </summary>
        public virtual void RemoveExpiredUninstalledApplications()
        {
            // Added, in days, to the software's entitlement period in innerCondition. For example,
            // with an EntitlementPeriod of 30 and a latency of 7, an uninstalled application whose
            // LastChangeDate is 37 or more days old qualifies; at 36 days it does not.
            var latency = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RemovedApplicationLatency;

            // Despite its variable name, this is a DeleteQueryCommand, and it also serves as the
            // container for the later steps. A source qualifies when its inventory is not
            // installed and its demand has no CreateDate or is at least the entitlement period
            // old. A missing period counts as 0, so such a source qualifies at once. Unlike
            // innerCondition, this step adds no latency.
            var updateQueryCommand = new DeleteQueryCommand(
                 DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource"),
                 @"SourceInventory.Installed = 0 
						AND T(LCMLicenseDemandClassBase)[CreateDate IS NULL OR ( DATEDIFF(day, CreateDate, getdate()) >= ISNULL(Software.EntitlementPeriod, 0) )]");

            // Shared by the access unlink, the usage unlink and the final inventory deletion, so
            // all three use the same age threshold.
            var innerCondition = "Installed = 0 AND DATEDIFF(day, LastChangeDate, getdate()) >= ISNULL(ReportedApplication.ReportAs.EntitlementPeriod, 0) + " + latency;

            var invalidApplicationCommand = new UpdateQueryCommand(
                DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassAccess"),
                "InventoryApplication",
                "NULL AS InventoryApplication",
                "InventoryApplication[" + innerCondition + "]");
            updateQueryCommand.Add(invalidApplicationCommand);

            var invalidApplicationUsageCommand = new UpdateQueryCommand(
                DataSchemaHelper.SPSApplicationClassUsageId,
                "InventoryApplication",
                "NULL AS InventoryApplication",
                "InventoryApplication[" + innerCondition + "]");
            updateQueryCommand.Add(invalidApplicationUsageCommand);

            // Clears the link on usage rows whose fingerprint has no ReportAs, or whose ReportAs
            // is not the SPSSoftwareClassBase ID of the same object. No age condition applies to
            // this step.
            var invalidFingerprintApplicationUsageCommand = new UpdateQueryCommand(
                DataSchemaHelper.SPSApplicationClassUsageId,
                "InventoryApplication",
                "NULL AS InventoryApplication",
                "InventoryApplication.ReportedApplication.ReportAs IS NULL OR InventoryApplication.ReportedApplication.ReportAs <> T(SPSSoftwareClassBase).ID");
            updateQueryCommand.Add(invalidFingerprintApplicationUsageCommand);

            // Deletes the uninstalled inventory applications themselves, but only those that no
            // LCMLicenseDemandClassSource row still points to. The source deletion is chained
            // first, so if the chained commands run in the order added, sources it removed no
            // longer block this step.
            var removeNotInstalledApplicationCommand = new DeleteQueryCommand(
                   DataSchemaHelper.SPSInventoryClassApplicationId,
                   innerCondition + " AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceInventory = base.[ID]))");
            updateQueryCommand.Add(removeNotInstalledApplicationCommand);

            DataLayerHelper.ExecuteCommand(updateQueryCommand);
        }

        /// <summary>
        /// Removes demands flagged as deleted. Then, under a new session, it restores demands whose
        /// consolidating base demand is gone, recomputes license states from their assignments, and
        /// resets suite-consolidated demands with an invalid base. Finally it activates the stamped
        /// demands and licenses.
        /// </summary>
        public virtual void PostProcessDeletedDemands()
        {
            LogHelper.LogDebug("Run post-process delete demands.");

            var affectedRecords = this.RemoveDemandsMarkedAsDeleted();

            // Registered after the removal step, because only the three recovery commands below
            // stamp rows with this id. Activation later selects rows by that stamp.
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                var command = this.RecoveryBaseDemands(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                command = this.RecoveryLicenses(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                command = this.ResetInvalidConsolidatedDemandsBySoftwareSuites(localSessionId);
                DataLayerHelper.ExecuteCommand(command);
            }
            catch
            {
                // Unregistered only on failure. On success the id is passed on to
                // ActivateObjectWithinProcess.
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }

            BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(localSessionId), new LicenseActivationDescriptor(localSessionId));
        }

        /// <summary>
        /// Licenses whose base license disappeared go back to Active and lose their assignments.
        /// License states are then recomputed from the assignments that remain. Demands whose
        /// assignment now points at no license become PartiallyLicensed and those assignment rows
        /// are deleted. Activation and a queued hosting-demand removal follow.
        /// </summary>
        public virtual void PostProcessDeletedLicenses()
        {
            LogHelper.LogDebug("Run post-process delete licenses.");

            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                var command = this.RecoveryUpdateLicenses(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                command = this.RecoveryLicenses(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                command = this.RecoveryLicenseDemandAssignments(localSessionId);
                DataLayerHelper.ExecuteCommand(command);
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }

            // The demand descriptor gets extra arguments here (string.Empty and true), unlike the
            // other post-processing methods, which pass only the session id.
            BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(localSessionId, string.Empty, true),
                    new LicenseActivationDescriptor(localSessionId));

            // Uses BizLogicProcessManager.Instance directly, not the overridable property, so this
            // work item always goes to the global manager's queue. An empty Guid array is passed
            // as the id set together with the CompanyCode filter.
            BizLogicProcessManager.Instance.Queue.Add(
                new CloudSubscriptionDemandsManagerWorkItem(new InventoryEventArgs(FragmentIdType.HostingDemands, new Guid[0], InventoryFilterType.CompanyCode),
                    DemandAction.Remove));
        }

        /// <summary>
        /// Fingerprints left without a report-as application are hidden. Licenses without software
        /// return to Active, and their demand assignments are dropped. Suite consolidations are
        /// rechecked. Demands without software are removed. The stamped rows are then activated.
        /// </summary>
        public virtual void PostProcessDeletedSoftware()
        {
            LogHelper.LogDebug("Run post-process delete software.");

            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                var command = this.RecoveryFingerprints(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                command = this.RecoveryLicensesWithoutSoftware(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                command = this.ResetInvalidConsolidatedDemandsBySoftwareSuites(localSessionId);
                DataLayerHelper.ExecuteCommand(command);

                // Runs immediately rather than as part of the stamped command chain, so the
                // removed demands take no part in the activation below.
                this.RecoveryDemandsWithoutSoftware();
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }

            BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(localSessionId), new LicenseActivationDescriptor(localSessionId));
        }

        public virtual void PostProcessDeletedTargets()
        {
            // Anonymous demands are kept even when they have no target; only non-anonymous demands
            // without a target are removed.
            LicenseDemandManager.Instance.RemoveDemands("(Target IS NULL AND [Anonymous] = 0)");
        }

        /// <summary>
        /// Does nothing when long-running processes are disabled in configuration. The first two
        /// steps run through ExecuteWithoutThrowException. The later steps are called directly, so
        /// an exception in one of them stops the sequence before the license steps.
        /// </summary>
        public virtual void ReactivateObjectsInWrongState()
        {
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.LogInfo("Reactivate objects in wrong state process is disabled. See 'talnerex.LicenseManager-disableLCM' settings in SPS.config.");
                return;
            }

            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(this.ReactivateLicensedDemandsWithoutEntitlements);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(LicenseModelRecovery.Instance.ResetDemandsWithInconsistentCountExpression);
            this.ResetSuiteConsolidatedDemandsIfConditionsNotMet();

            this.ResetDemandsThatCanBeConsolidatedBySoftwareSuites();

            this.ReactivateLicenseDemands();
            this.ReactivateLicenses();
            License.LicenseManager.Instance.ResetRestrictedLicensesForSpecifiedTargets();
        }

        /// <summary>
        /// Resets demands that could be covered by a demand for a suite containing their software.
        /// For a demand to qualify, another demand must exist for the suite software, in an
        /// active-like state, that either has the same target or is a Single-consolidation demand
        /// on the user assigned to this demand's asset. Reset demands go back to LicensingPending
        /// so that activation can consolidate them.
        /// </summary>
        public void ResetDemandsThatCanBeConsolidatedBySoftwareSuites()
        {
            LogHelper.LogInfo("Run reset for consolidated LRQs in wrong state.");
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                // The "State > {0}" tests depend on the numeric order of LicenseDemandState.
                // Placeholders p0/p5 and p1/p6 carry the same values for the outer demand and the
                // suite demand. Demands already ignored by consolidation, marked lower-level or
                // suspended are skipped. The same-target branch is excluded when the demand's
                // reason is target-identification failure.
                var stateCond = string.Format(@"
                       State > {0} AND State <> {1}
					   AND Reason NOT IN ({2}, {3}, {4})
					   AND T(LCMLicenseDemandClassBase)[ISNULL(PreventConsolidation, 0) = 0 AND Anonymous = 0]
                       AND EXISTS(SUBQUERY([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2] as s, s.id, 
                            s.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software           
                            AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as sl, sl.Id,
		                        sl.Software = s.IncludedIntoSuite
								AND sl.T(LCMLicenseDemandClassState)[State > {5} AND State <> {6}
									AND Reason NOT IN ({7}, {8})]
								AND (
									(sl.Target = base.T(LCMLicenseDemandClassBase).Target AND base.Reason <> {9})
									OR (
											sl.LicenseModel.ConsolidationType = {10} 
											AND base.T(LCMLicenseDemandClassBase).LicenseModel.ConsolidationType <> {11}
											AND sl.Target.T(SPSUserClassBase).ID = base.T(LCMLicenseDemandClassBase).Target.T(SPSAssetClassBase).AssignedUser
									)
								)
	                        ))
                        ))",
                    (int)LicenseDemandState.InvalidOrRestrictedAssignmentFound, // p0
                    (int)LicenseDemandState.NoAssignmentTargetFound, // p1
                    (int)LicenseDemandStateReason.RequirementIgnoredByConsolidation, //p2
                    (int)LicenseDemandStateReason.LowerLevelDemand, //p3
                    (int)LicenseDemandStateReason.ActivationSuspended, //p4
                    (int)LicenseDemandState.InvalidOrRestrictedAssignmentFound, //p5
                    (int)LicenseDemandState.NoAssignmentTargetFound, //p6
                    (int)LicenseDemandStateReason.LowerLevelDemand, // p7
                    (int)LicenseDemandStateReason.ActivationSuspended, // p8
                    (int)LicenseDemandStateReason.DemandWithTargetIdentifcationFailure, // p9
                    LicenseModelConsolidationType.Single, // p10
                    LicenseModelConsolidationType.Single); // p11

                // The final false argument selects the full reset in ResetDemands. That reset
                // clears Ignored, IgnoreReason and BaseDemand and also resets the demands
                // consolidated under these ones.
                var command = this.ResetDemands(localSessionId, stateCond, false, false);
                DataLayerHelper.ExecuteCommand(command);

                // Activation here is inside the try, so a failure during activation also
                // unregisters the session.
                BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(localSessionId), new DemandActivationDescriptor(localSessionId));
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }
        }

        /// <summary>
        /// The reverse of the suite consolidation above. It takes NotLicensed demands ignored by
        /// consolidation whose base demand no longer qualifies, meaning no suite relation links
        /// this demand's software to the base demand's software while the base is in an active-like
        /// state and shares the target or is tied through the user and asset assignment in either
        /// direction. Those demands are reset so they are licensed on their own again.
        /// </summary>
        private void ResetSuiteConsolidatedDemandsIfConditionsNotMet()
        {
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                // In the Single-consolidation branch, the user and asset link is tested in both
                // directions: the base targets the asset's assigned user, or the base targets an
                // asset whose assigned user is this demand's target.
                var stateCond = string.Format(@"
                       State = {0} AND Reason = {1}
                       AND NOT EXISTS(SUBQUERY([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2] as s, s.id, 
                            s.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software           
                            AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as base_demand, base_demand.Id,
		                        base_demand.ID = base.T(LCMLicenseDemandClassBase).BaseDemand
                                AND base_demand.Software = s.IncludedIntoSuite
								AND base_demand.T(LCMLicenseDemandClassState)[State > {2} AND State <> {3}]
								AND (
									base_demand.Target = base.T(LCMLicenseDemandClassBase).Target	
									OR (
											base_demand.LicenseModel.ConsolidationType = {4}
										    AND (
                                                base_demand.Target.T(SPSUserClassBase).ID = base.T(LCMLicenseDemandClassBase).Target.T(SPSAssetClassBase).AssignedUser
                                                OR
                                                base_demand.Target.T(SPSAssetClassBase).AssignedUser = base.T(LCMLicenseDemandClassBase).Target.T(SPSUserClassBase).ID
                                                )
									)
								)
	                        ))
                        ))",
                    (int)LicenseDemandState.NotLicensed, //p0
                    (int)LicenseDemandStateReason.RequirementIgnoredByConsolidation, //p1
                    (int)LicenseDemandState.AwaitingLicenseAssignment, // p2
                    (int)LicenseDemandState.NoAssignmentTargetFound, // p3
                    LicenseModelConsolidationType.Single); // p4

                var command = this.ResetDemands(localSessionId, stateCond, false, false);
                DataLayerHelper.ExecuteCommand(command);

                BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(localSessionId), new DemandActivationDescriptor(localSessionId));
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }
        }

        /// <summary>
        /// Stamps licenses and sets them to Active/Initial. Then it moves partially assigned base
        /// licenses to FullyAssigned, removes every assignment of the stamped licenses, and
        /// reactivates them.
        /// </summary>
        private void ReactivateLicenses()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(@"(");
            // Every Active license is selected, so each is restamped and loses its assignments.
            // Assigned licenses are selected when their reason belongs to another state, or when
            // they have no license pool.
            sb.AppendFormat("(s.State = {0})", (int)LicenseState.Active);
            sb.AppendFormat(
                "OR (s.State IN ({0}, {1}) AND (ISNULL(r.State, 0) <> s.State OR l.LicensePool IS NULL) )",
                (int)LicenseState.PartiallyAssigned,
                (int)LicenseState.FullyAssigned);
            sb.Append(")");
            // A license whose object still has a process-queue item in any state other than 2 is
            // skipped, so licenses with queued work are left alone.
            sb.AppendFormat(
                     "AND NOT EXISTS(SELECT '' FROM [SPSProcessQueueClassItem] as wi with(nolock) WHERE wi.RootObjectID = s.[Expression-ObjectID] AND wi.State NOT IN (2))");

            var localSessionId = ProcessSessionManager.RegisterProcess();
            try
            {
                // The session id, state and reason are passed as command parameters. The WHERE
                // text built above is inserted by formatting.
                var query = string.Format(@"UPDATE s
							SET SourceProcess = @SourceProcess, [State] = @state, Reason= @reason
							FROM SPSAssetClassLicenseState s
							INNER JOIN SPSAssetClassLicense l ON s.[Expression-ObjectID] = l.[Expression-ObjectID]
							LEFT JOIN SPSCommonPickupObjectStateReason r ON r.[Value] = s.Reason
							WHERE {0}", sb);

                var command = new DirectDbCommand(
                    cmd =>
                    {
                        cmd.AddParameter("@SourceProcess", localSessionId);
                        cmd.AddParameter("@state", LicenseState.Active);
                        cmd.AddParameter("@reason", LicenseStateReason.Initial);
                        cmd.CommandText = query;
                    });

                // Does not set SourceProcess. Licenses matched by the first update are already
                // Active by the time this runs, so it only reaches PartiallyAssigned licenses that
                // the first update left alone and that another license names as BaseLicense.
                command.Add(new DirectDbCommand(string.Format(@"UPDATE s
							SET [State] = {0}, Reason = {1}
							FROM SPSAssetClassLicenseState s
							INNER JOIN SPSAssetClassLicense l ON s.[Expression-ObjectID] = l.[Expression-ObjectID]
							WHERE s.[State] = {2} 
								AND EXISTS(SELECT '' FROM SPSAssetClassLicenseBaseLicense bl with(nolock) WHERE bl.BaseLicense = l.[ID])",
                        (int)LicenseState.FullyAssigned,
                        (int)LicenseStateReason.TerminatedMigratedToGreaterLicenseEdition,
                        (int)LicenseState.PartiallyAssigned)));

                // Given the same session id as the stamp above, and chained so that the removal
                // runs in the same Execute call.
                command.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(localSessionId));
                command.Execute();
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }

            BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(localSessionId), new LicenseActivationDescriptor(localSessionId));

            LogHelper.LogInfo("Reactivate licenses.");
        }

        /// <summary>
        /// Finds licenses whose AvailableCount is smaller than the total Count of their demand
        /// assignments. For example, an AvailableCount of 10 with assignments of 4 and 8 gives 12,
        /// so the license is set back to Active/Initial, loses its assignments and is reactivated.
        /// A license with no assignments yields no subquery row, so the comparison is not true and
        /// the license is not selected.
        /// </summary>
        public void ReactivateOverAssignedLicenses()
        {
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                var filter = @"s.[AvailableCount] < (select SUM(ISNULL(lds.[Count], 0)) from LCMLicenseDemandClassLicenseAssignment lds where lds.AssignedLicense = l.ID group by lds.AssignedLicense)";

                var query = @"UPDATE s
							SET SourceProcess = @SourceProcess, [State] = @state, Reason= @reason
							FROM SPSAssetClassLicenseState s
							INNER JOIN SPSAssetClassLicense l ON s.[Expression-ObjectID] = l.[Expression-ObjectID]
							LEFT JOIN SPSCommonPickupObjectStateReason r ON r.[Value] = s.Reason
							WHERE " + filter;

                var command = new DirectDbCommand(
                    cmd =>
                    {
                        cmd.AddParameter("@SourceProcess", localSessionId);
                        cmd.AddParameter("@state", LicenseState.Active);
                        cmd.AddParameter("@reason", LicenseStateReason.Initial);
                        cmd.CommandText = query;
                    });

                command.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(localSessionId));
                command.Execute();
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }

            BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(localSessionId), new LicenseActivationDescriptor(localSessionId));

            LogHelper.LogInfo("Reactivate licenses that have assigned count bigger than usage rights.");
        }

        /// <summary>
        /// Selects demands in inconsistent states, stamps them with a marker session, and then
        /// resets the marked demands under a second session, which is the one that gets activated.
        /// </summary>
        private void ReactivateLicenseDemands()
        {
            var assetRelevantStatuses = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.AssetRelevantForLicenseComplianceStatuses;
            var personRelevatStatuses = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses;

            // Person statuses followed by asset statuses, rendered as one list. It is compared
            // against the state of the demand target's common record.
            var tcmnRelevantStatuses = personRelevatStatuses.Concat(assetRelevantStatuses).InList();

            var sb = new System.Text.StringBuilder();
            sb.Append(@"(");
            // Demands in these states are selected when their reason belongs to a different state.
            // A reason with no matching row counts as state 0.
            sb.AppendFormat(
                "(s.State IN ({0}, {1}, {2}, {3}, {4}) AND ISNULL(r.State, 0) <> s.State)",
                (int)LicenseDemandState.AwaitingLicenseAssignment,
                (int)LicenseDemandState.PartiallyLicensed,
                (int)LicenseDemandState.NotLicensed,
                (int)LicenseDemandState.Licensed,
                (int)LicenseDemandState.NoAssignmentTargetFound);

            // Demands in these states are always selected.
            sb.AppendFormat(
                " OR (s.State In ({0}, {1}, {2}))",
                (int)LicenseDemandState.MarketingDataRequired,
                (int)LicenseDemandState.LicensingPending,
                (int)LicenseDemandState.InvalidOrRestrictedAssignmentFound);

            // NotLicensed demands that prevent consolidation are selected unless their reason is
            // the hosting or lower-level one.
            sb.AppendFormat(" OR (s.State = {0} AND s.Reason NOT IN ({1}, {2}) AND ISNULL(d.PreventConsolidation, 0) = 1)", (int)LicenseDemandState.NotLicensed, (int)LicenseDemandStateReason.IgnoredAsNotRelevantForHosting, (int)LicenseDemandStateReason.LowerLevelDemand);

            // Count mismatches. For example, a demand with a Count of 3 and an
            // AssignedLicensesCount of 5, or one with a negative MissingLicensesCount, is
            // selected.
            sb.Append(" OR s.MissingLicensesCount < 0 OR d.[Count] < s.AssignedLicensesCount");

            // A Licensed demand that still reports missing licenses is inconsistent.
            sb.Append(string.Format(" OR (s.MissingLicensesCount > 0 AND s.State = {0})", (int)LicenseDemandState.Licensed));

            sb.Append(string.Format(" OR (s.AssignedLicensesCount > 0 AND s.Reason = {0})", (int)LicenseDemandStateReason.AssignedLicensesMismatch));

            // Awaiting or NotLicensed demands should have no assignment rows, so any row present
            // marks the demand for reset.
            sb.Append(string.Format(" OR (s.State IN ({0}, {1}) AND EXISTS(SELECT '' FROM LCMLicenseDemandClassLicenseAssignment da with(nolock) WHERE da.[Expression-ObjectID] = s.[Expression-ObjectID]) )", (int)LicenseDemandState.AwaitingLicenseAssignment, (int)LicenseDemandState.NotLicensed));

            // Manual, non-anonymous demands whose target has a status outside the relevant lists.
            // When the target has no common record, tcmn.State is NULL and NOT IN is not true, so
            // the demand is not selected.
            sb.Append(string.Format(" OR (d.[Manual] = 1 AND d.Anonymous = 0 AND s.State NOT IN ({0}, {1}, {2}) AND tcmn.State NOT IN {3})",
                (int)LicenseDemandState.MarketingDataRequired, (int)LicenseDemandState.LicensingPending, (int)LicenseDemandState.NoAssignmentTargetFound, tcmnRelevantStatuses));

            sb.Append(string.Format(" OR (d.[Count] < 0 AND s.State NOT IN ({0}, {1}, {2}))",
                (int)LicenseDemandState.MarketingDataRequired, (int)LicenseDemandState.UpdatingState, (int)LicenseDemandState.NoAssignmentTargetFound));

            sb.Append(")");
            // As with licenses, demands with an open process-queue item other than state 2 are
            // left alone.
            sb.Append(@" AND NOT EXISTS(SELECT '' FROM [SPSProcessQueueClassItem] as wi with(nolock) WHERE wi.RootObjectID = s.[Expression-ObjectID] AND wi.State NOT IN (2) )");

            var localSessionId = ProcessSessionManager.RegisterProcess();

            // A second session, registered through the fully qualified
            // Valnonex.WorkProcess.Core.Components type. It stamps the rows during the reset,
            // while localSessionId only marks candidates.
            var localResetSessionId = Valnonex.WorkProcess.Core.Components.ProcessSessionManager.RegisterProcess();

            try
            {
                var query = string.Format(@"UPDATE s
							SET SourceProcess = @SourceProcess
							FROM LCMLicenseDemandClassState s
							INNER JOIN LCMLicenseDemandClassBase d ON s.[Expression-ObjectID] = d.[Expression-ObjectID]
							LEFT JOIN LCMDemandEntityClassBase de ON de.ID = d.Target
							LEFT JOIN SPSCommonClassBase tcmn ON tcmn.[Expression-ObjectID] = de.[Expression-ObjectID]
							LEFT JOIN SPSCommonPickupObjectStateReason r ON r.[Value] = s.Reason
							WHERE
								{0}", sb);

                var command = new DirectDbCommand(
                    cmd =>
                    {
                        cmd.AddParameter("@SourceProcess", localSessionId);
                        cmd.CommandText = query;
                    });

                // With ignoreRejectedDemands true, the first reset step overwrites the marker
                // stamp with localResetSessionId. The state change then skips
                // NoAssignmentTargetFound and NotLicensed rows, which keep their state but still
                // have their counts zeroed and assignments removed.
                command.Add(
                    this.ResetDemands(
                        localResetSessionId,
                        string.Format("SourceProcess = '{0}'", localSessionId),
                        false, true));
                command.Execute();
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                Valnonex.WorkProcess.Core.Components.ProcessSessionManager.UnregisterProcess(localResetSessionId);
                throw;
            }

            // Activation uses the reset session, because after the reset that id is what the
            // selected rows carry.
            BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(localResetSessionId), new LicenseActivationDescriptor(localResetSessionId));

            LogHelper.LogInfo("Reactivate license requirements.");
        }

        /// <summary>
        /// Recalculates installation, demand, license, software and demand-rule statistics. It is
        /// skipped when long-running processes are disabled or when another process already holds
        /// the machine-wide mutex.
        /// </summary>
        public virtual void RecalculateLCMObjectStatistics()
        {
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.LogInfo("Recalculate statistical fields process is disabled. See 'talnerex.LicenseManager-disableLCM' settings in SPS.config.");
                return;
            }

            // Created without initial ownership; ownership is taken only through TryEnterMutex.
            // The using block disposes the handle on every path.
            using (Mutex syncObject = new Mutex(false, GlodalSyncRecalculateStatisticsName))
            {
                // When the mutex cannot be taken, the call logs and returns, so a concurrent
                // caller skips this run rather than waiting for the other one.
                if (!syncObject.TryEnterMutex())
                {
                    LogHelper.LogInfo("Statistics Recalculation Processor: Unable to activate process. Another process is already in progress.");
                    return;
                }

                try
                {
                    LogHelper.LogDebug("Run recalculate LCM object statistics process.");

                    LogHelper.LogDebug("Recalculating software & fingerprint installation statistics.");
                    LicenseDemandManager.Instance.RecalculateSoftwareInstallationCount();

                    LogHelper.LogDebug("Recalculating license demand statistics.");
                    DataLayerHelper.ExecuteCommand(LicenseDemandStatistics.GetRecalculateStatisticsQuery());

                    LogHelper.LogDebug("Recalculating license statistics.");
                    DataLayerHelper.ExecuteCommand(License.LicenseManager.Instance.GetRecalculateStatisticsQuery());

                    LogHelper.LogDebug("Recalculating software statistics.");
                    DataLayerHelper.ExecuteCommand(Software.Instance.GetRecalculateStatisticsQuery());

                    LogHelper.LogDebug("Recalculating demand rule statistics.");
                    DataLayerHelper.ExecuteCommand(LicenseDemandRule.RecalculateStatistics());
                }
                finally
                {
                    // Released in finally so that a failure in any recalculation step still frees
                    // the lock for the next run.
                    syncObject.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Licensed demands with a positive Count but no assignment rows are marked, reset under a
        /// second session, and reactivated. For example, a demand with a Count of 2 in state
        /// Licensed and no assignment goes back to LicensingPending. A demand with a Count of 0 is
        /// left alone.
        /// </summary>
        public void ReactivateLicensedDemandsWithoutEntitlements()
        {
            var localSessionId = ProcessSessionManager.RegisterProcess();

            var localResetSessionId = Valnonex.WorkProcess.Core.Components.ProcessSessionManager.RegisterProcess();

            try
            {
                var query = @"UPDATE s
							SET SourceProcess = @SourceProcess
							FROM LCMLicenseDemandClassState s
							INNER JOIN LCMLicenseDemandClassBase d ON s.[Expression-ObjectID] = d.[Expression-ObjectID]
							WHERE
								s.State = @State AND 
								d.[Count] > 0 AND 
								NOT EXISTS(SELECT NULL FROM LCMLicenseDemandClassLicenseAssignment ass with(nolock) WHERE ass.[Expression-ObjectID] = s.[Expression-ObjectID])";

                var command = new DirectDbCommand(
                    cmd =>
                    {
                        cmd.AddParameter("@SourceProcess", localSessionId);
                        cmd.AddParameter("@State", (int)LicenseDemandState.Licensed);
                        cmd.CommandText = query;
                    });

                // The full reset (false, false) is used, so BaseDemand links are cleared and
                // demands consolidated under these ones are reset too.
                command.Add(this.ResetDemands(localResetSessionId, string.Format("SourceProcess = '{0}'", localSessionId), false, false));
                command.Execute();
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                ProcessSessionManager.UnregisterProcess(localResetSessionId);
                throw;
            }

            // Only demands are activated here, not licenses.
            BizlogicProcessManager.ActivateDemandWithinProcess(localResetSessionId);
        }

        /// <summary>
        /// Same gate as the other long-running processes. It then runs only the base-demand
        /// recovery under a new session and activates the demands that recovery stamped.
        /// </summary>
        public virtual void ReactivateDemandsWithoutBaseDemand()
        {
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.LogInfo("Recalculate demands without BaseDemand process is disabled. See 'talnerex.LicenseManager-disableLCM' settings in SPS.config.");
                return;
            }

            LogHelper.LogDebug("Run reactivate demands without BaseDemand process.");
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                var command = this.RecoveryBaseDemands(localSessionId);
                DataLayerHelper.ExecuteCommand(command);
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }

            BizlogicProcessManager.ActivateDemandWithinProcess(localSessionId);
        }

        public virtual void ResetInconsistentDemands()
        {
            // Owner relocation runs before the downgrade-entitlement check.
            this.ResetDemandsWithInconsistentOwners();
            this.ResetDemandsWithInvalidDowngradeEntitlements(Guid.Empty);
        }

        /// <summary>
        /// Chooses the activation by type. For licenses, Retired becomes Active/Initial and
        /// FullyAssigned becomes PartiallyAssigned/VersionUpgrade through a direct state set; any
        /// other state goes through ActivateLicense. For demands, Retired becomes
        /// LicensingPending/Initial, and otherwise ActivateLicenseRequirement is called with
        /// forceActivate. forceActivate affects demands only.
        /// </summary>
        public virtual void ActivateObject(Guid typeID, Guid objectID, int objectState, bool forceActivate = false)
        {
            if (this.IsLicenseType(typeID))
            {
                if (objectState == (int)LicenseState.Retired || objectState == (int)LicenseState.FullyAssigned)
                {
                    var state = objectState == (int)LicenseState.Retired ? LicenseState.Active : LicenseState.PartiallyAssigned;
                    var reason = objectState == (int)LicenseState.Retired ? LicenseStateReason.Initial : LicenseStateReason.VersionUpgrade;

                    StateManager.Instance.SetState(typeID, objectID, state, reason);
                }
                else
                {
                    BizLogicStateManager.Instance.ActivateLicense(objectID);
                }
            }
            else if (this.IsDemandType(typeID))
            {
                if (objectState == (int)LicenseDemandState.Retired)
                {
                    StateManager.Instance.SetState(typeID, objectID, LicenseDemandState.LicensingPending, LicenseDemandStateReason.Initial);
                }
                else
                {
                    BizLogicStateManager.Instance.ActivateLicenseRequirement(objectID, forceActivate);
                }
            }
            else
            {
                // Objects of other types are compared against the demand Retired value and are
                // activated unless their state equals it.
                if (objectState != (int)LicenseDemandState.Retired)
                {
                    StateManager.Instance.ActivateState<int, int>(typeID, objectID);
                }
            }
        }

        /// <summary>
        /// Each step is isolated by ExecuteWithoutThrowException, so a failure in one does not stop
        /// the next. Duplicates are handled first, and RemoveInvalidDemands runs after them, which
        /// removes the demands RemoveDuplicateDemands left without Software.
        /// </summary>
        public void CleanupInvalidDemands()
        {
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(RemoveDuplicateDemands);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(this.RemoveInconsistentDemands);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(this.RemoveInvalidDemands);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(this.CleanupOrphanedOracleInstallations);
        }

        public void ActualizeSuiteTable()
        {
            Software.ActualizeSuiteTable();
        }

        /// <summary>
        /// Finds every class attached to LCMLicenseDemandType with cardinality 0 (labelled 'One' by
        /// the query), except SPSCommonClassBase. For each such class it repeatedly loads up to
        /// 1000 demands that lack a row in that class's table, adds an empty fragment of that class
        /// and saves the demand. It moves on once a query returns no IDs.
        /// </summary>
        public void FixMissingMandatoryCustomDDforLRQ()
        {
            const string getMandatoryDDSql = @"
				select t.name typename,t.id,
				case t2c.cardinality
				  when 0 then 'One'
				  when 1 then 'OneOrMany'
				  when 2 then 'ZeroOrOne'
				  when 3 then 'ZeroOrMany'
				  else 'unknown' end cardinality, 
				  c.name classname,c.id
				from
				schemaobjecttype t
				inner join
				SchemaObjectTypeToClass t2c on t.id=t2c.RelatedSchemaObjectType 
				inner join
				SchemaObjectClass c on c.id=t2c.RelatedSchemaObjectClass
				where 
				t.name like 'LCMLicenseDemandType' and t2c.cardinality=0 and c.name != 'SPSCommonClassBase'
				order by t.name, t2c.Cardinality, c.name
				";
            var mandatoryDDList = new List<string>();
            // Only the classname column is collected; the other selected columns are not read.
            DirectDbCommand.ExecuteReader(c => { c.CommandText = getMandatoryDDSql; },
                r => mandatoryDDList.Add(r["classname"].ToString()));

            foreach (var ddName in mandatoryDDList)
            {
                while (true)
                {
                    var objIdList = new List<Guid>();
                    // The class name becomes a bracket-delimited identifier, so any "]" in it is
                    // doubled, following SQL Server quoting rules.
                    var getMissingInstances = @"
					select top 1000 t.ID
					from 
					LCMLicenseDemandType t
					left join [" + ddName.Replace("]", "]]") +
                        @"] x on t.ID = x.[Expression-ObjectID]
					where x.ID is null
					";
                    DirectDbCommand.ExecuteReader(c => { c.CommandText = getMissingInstances; },
                r => objIdList.Add(Guid.Parse(r["ID"].ToString())));

                    // Leaves only the inner loop; the next class in the list is then processed.
                    if (objIdList.Count == 0)
                        break;

                    foreach (var objectId in objIdList)
                    {
                        // Loads the whole object with all fragments before adding the missing one,
                        // then saves it through the data-relation Update.
                        var objectRequest = new DataLayer.ObjectRequest("LCMLicenseDemandType", objectId,
                            FragmentSelectOption.All);
                        objectRequest.Load();
                        var spsObject = objectRequest.SpsObject;
                        var row = spsObject.CreateFragment(ddName);
                        spsObject.AddFragment(ddName, row);
                        ((SPSDataRelationBase)spsObject).Update();
                    }
                }
            }
        }

        /// <summary>
        /// Runs several independent removals, each restricted to non-manual demands: person targets
        /// with an irrelevant status, asset targets with an irrelevant status, entitlement-period
        /// and power-state conditions, environment conditions, tenant-invalid demands when company
        /// codes are used, and software whose state is outside the relevant list.
        /// </summary>
        private void RemoveInconsistentDemands()
        {
            var inconsistentPersonCondition =
                "([Manual] = 0 AND Target.UsedInTypeSPSUserType IS NOT NULL AND Target.T(SPSCommonClassBase).State NOT IN " + this.RelevantForCompliancePersonStatuses + ")";

            LicenseDemandManager.Instance.RemoveDemands(inconsistentPersonCondition);

            // Demands whose source is a demand rule with a DataQuery are kept even when their
            // asset's status is irrelevant.
            var inconsistentTargetCondition =
                "([Manual] = 0 AND Target.T(SPSAssetClassBase).ID IS NOT NULL AND Target.T(SPSCommonClassBase).State NOT IN " + this.RelevantStatuses + ") AND T(LCMLicenseDemandClassSource).SourceDemandRule.DataQuery IS NULL";

            LicenseDemandManager.Instance.RemoveDemands(inconsistentTargetCondition);

            var inconsistentPowerStateCondition = @"[Manual] = 0 
                                    AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id, d.[Expression-ObjectID] = base.[Expression-ObjectID] 
									AND (" + DemandsManager<InventoryEventArgs>.GetEntitlementPeriodConditionAsql("d") + @") 
                                    AND (" + DemandsManager<InventoryEventArgs>.GetPowerStateConditionAsql("d") + @") ))";

            LicenseDemandManager.Instance.RemoveDemands(inconsistentPowerStateCondition);

            var inconsistentEnvironment = @"[Manual] = 0 
                                    AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id, d.[Expression-ObjectID] = base.[Expression-ObjectID] 								
                                    AND " + DemandsManager<InventoryEventArgs>.GetEnvironmentExistsConditionAsql("d") + "))";

            LicenseDemandManager.Instance.RemoveDemands(inconsistentEnvironment);

            if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
            {
                MultiTenancyManager.Instance.RemoveInvalidDemands();
            }

            // A missing software state is replaced by 160 before the NOT IN test.
            var invalidReportAsCondition = "[Manual] = 0 AND ISNULL(Software.T(SPSCommonClassBase).State, 160) NOT IN " + this.RelevantForSoftwareStatuses;

            LicenseDemandManager.Instance.RemoveDemands(invalidReportAsCondition);
        }

        /// <summary>
        /// Two steps. The first deletes duplicate source rows of a demand, where a duplicate is a
        /// row that matches another row by the first non-null of booking, rule, group and
        /// inventory. Within each identical tuple it keeps the row created earliest. The second
        /// clears Target and Software on duplicate demands, so a later removal of demands without
        /// software drops them.
        /// </summary>
        private static void RemoveDuplicateDemands()
        {
            // For example, if demand X has sources A (created first) and B that refer to the same
            // inventory row, B gets RowNumber 2 and is deleted, while A is kept.
            var deleteDemandSourceCommand = new DirectDbCommand(@"
				DELETE FROM LCMLicenseDemandClassSource
				WHERE ID IN 
				(SELECT qqq.ID FROM
				(SELECT s1.ID, s1.[Expression-ObjectID]
					,ROW_NUMBER() OVER(PARTITION BY s1.[Expression-ObjectID], s1.SourceBooking, s1.SourceDemandRule, s1.SourceGroup, s1.SourceInventory ORDER BY s1.Created) AS RowNumber
					FROM LCMLicenseDemandClassSource s1 with (nolock)
					INNER JOIN LCMLicenseDemandClassSource s2 with (nolock) ON s1.[Expression-ObjectID] = s2.[Expression-ObjectID] AND s1.ID <> s2.ID
					AND COALESCE(s1.SourceBooking, s1.SourceDemandRule, s1.SourceGroup, s1.SourceInventory) = COALESCE(s2.SourceBooking, s2.SourceDemandRule, s2.SourceGroup, s2.SourceInventory)								
					group by s1.ID,  s1.Created, s1.[Expression-ObjectID], s1.SourceBooking, s1.SourceDemandRule, s1.SourceGroup, s1.SourceInventory
				) as qqq WHERE qqq.RowNumber <> 1)
				");
            DataLayerHelper.ExecuteCommand(deleteDemandSourceCommand);

            // Nulls the links rather than deleting. Among demands sharing Software and Target, the
            // one with the highest Count, then the earliest CreateDate, then the lowest ID is
            // kept. For example, with Counts of 5 and 3, the demand with 3 loses both links.
            // Demands with a NULL Target never match, because NULL = NULL is not true.
            var deleteDemandsCommand = new DirectDbCommand(@"
				UPDATE d1 SET 
					 Target = NULL, 
					 Software = NULL
				FROM LCMLicenseDemandClassBase as d1 with (nolock) 
				WHERE
				EXISTS(SELECT '' FROM LCMLicenseDemandClassBase d2 with (nolock) 
					WHERE d1.ID <> d2.ID 
				   AND d1.Software = d2.Software AND d1.[Target] = d2.[Target]
				) AND d1.ID NOT IN 
				( 
				SELECT TOP(1) d3.ID FROM LCMLicenseDemandClassBase d3 with (nolock) 
				 WHERE d1.Software = d3.Software AND d1.[Target] = d3.[Target]
				 ORDER BY d3.[Count] DESC, d3.CreateDate, d3.ID
				)");
            DataLayerHelper.ExecuteCommand(deleteDemandsCommand);
        }

        /// <summary>
        /// Remove invalid demands that have no source or have deleted source
        /// </summary>
        public void RemoveInvalidDemands()
        {
            // remove demands that have deleted source                        
            var condition = string.Format(@"
					([Source] = {0} AND SourceDemandRule IS NULL)
					OR ([Source] = {1} AND (SourceGroup IS NULL OR SourceGroup.ADGroup IS NULL))
					OR ([Source] = {2} AND (SourceInventory IS NULL OR SourceInventory.ReportedApplication IS NULL 
						OR SourceInventory.ReportedApplication.ReportAs is NULL OR SourceInventory.ReportedApplication.ReportAs.AutoCreateLRQForFingerprint = 0 
						OR (ISNULL(T(LCMLicenseDemandClassBase).SoftwareChanged, 0) = 0 AND T(LCMLicenseDemandClassBase).Software <> SourceInventory.ReportedApplication.ReportAs)
                    ))                     
					OR ([Source] = {3} AND (SourceBooking IS NULL OR SourceBooking.Service.Software IS NULL OR T(LCMLicenseDemandClassBase).Software <> SourceBooking.Service.Software))
					OR ([Source] = {4} AND SourceDemand IS NULL)
					OR ([Source] = {5} AND SourceCloudSubscriber IS NULL)",
                    (int)LicenseDemandSource.DemandRule,
                    (int)LicenseDemandSource.ADGroup,
                    (int)LicenseDemandSource.Inventory,
                    (int)LicenseDemandSource.Booking,
                    (int)LicenseDemandSource.ProcessorEvent,
                    (int)LicenseDemandSource.CloudSubscribers);

            // Deletes source rows, not demands. A demand whose sources all vanish here is removed
            // by the third step. An inventory source is also dropped when its fingerprint reports
            // as software other than the demand's, unless SoftwareChanged is set on the demand.
            var cmd = new DeleteQueryCommand(DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource"), condition);
            DataLayerHelper.ExecuteCommand(cmd);

            // 2. remove demands that do not target or software
            condition = @"(Target IS NULL AND [Anonymous] = 0) 
					OR Software IS NULL";

            // Software IS NULL also catches the demands whose links RemoveDuplicateDemands
            // cleared.
            LicenseDemandManager.Instance.RemoveDemands(condition);

            // 3. remove demands without sources
            ProcessExecutionContext.Instance.Execute(this.RemoveDemandsWithoutSources);
        }

        /// <summary>
        /// Remove demands that have no source
        /// </summary>
        public void RemoveDemandsWithoutSources()
        {
            // Manual demands are kept even when they have no source rows.
            var condition = @"Manual = 0 AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.[Expression-ObjectID] = base.[Expression-ObjectID]))";

            LicenseDemandManager.Instance.RemoveDemands(condition);
        }

        /// <summary>
        /// The condition template is used twice. With the "SourceRemoteUsage." prefix, it clears
        /// the remote-usage link on demand sources whose usage belongs to this software but matches
        /// no executable. With an empty prefix, it deletes those usage rows. An executable with no
        /// Version matches any version, and a usage with no version is compared as an empty string.
        /// For example, an exe.Version of '10.%' matches '10.2'.
        /// </summary>
        public void RemoveDemandsWithInvalidRemoteUsage(Guid softwareObjId)
        {
            var condition = @"{0}[Expression-ObjectID] = '{1}' AND 
							NOT EXISTS(Subquery(SPSApplicationUsageClassExecutable as exe, exe.ID, exe.[Expression-ObjectID] = '{1}' AND base.{0}ApplicationName = exe.Executable AND ISNULL(base.{0}ApplicationVersion, '') LIKE ISNULL(exe.Version, '%') ))";

            var sourceDemandQuery = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassSourceId,
                "SourceRemoteUsage",
                "NULL as SourceRemoteUsage",
                string.Format(condition, "SourceRemoteUsage.", softwareObjId));

            var invalidApplicationUsageCommand = new DeleteQueryCommand(
                DataSchemaHelper.SPSApplicationClassUsageId,
                string.Format(condition, string.Empty, softwareObjId));

            sourceDemandQuery.Add(invalidApplicationUsageCommand);

            // The link clearing is chained before the usage deletion, and the general
            // invalid-demand cleanup runs afterwards.
            DataLayerHelper.ExecuteCommand(sourceDemandQuery);

            ProcessExecutionContext.Instance.Execute(this.RemoveInvalidDemands);
        }

        /// <summary>
        /// Returns a command chain without running it. The stamp written by the first update is
        /// what ties the later steps together. With ignoreRejectedDemands true, matches are stamped
        /// and their counts zeroed, and only rows not in NoAssignmentTargetFound or NotLicensed
        /// move to LicensingPending/Recalculation. With false, all matches move to that state, and
        /// their Ignored, IgnoreReason and BaseDemand are cleared. Assignments of stamped demands
        /// are removed in both modes.
        /// </summary>
        public CommandBase ResetDemands(Guid processId, string condition, bool resetOriginalLicenseModel = false, bool ignoreRejectedDemands = true)
        {
            // The condition is raw query text; it is logged and inserted as given.
            LogHelper.LogDebug("Run reset demands. ('" + condition + "')");

            UpdateQueryCommand cm;

            if (ignoreRejectedDemands)
            {
                cm = new UpdateQueryCommand(
                       DataSchemaHelper.LCMLicenseDemandClassStateId,
                       "SourceProcess, MissingLicensesCount, AssignedLicensesCount",
                       string.Format("'{0}' AS SourceProcess, 0 AS MissingLicensesCount, 0 AS AssignedLicensesCount", processId),
                       condition);

                cm.Add(new UpdateQueryCommand(
                        DataSchemaHelper.LCMLicenseDemandClassStateId,
                        "State, Reason",
                        string.Format("{0} AS State, {1} AS Reason", (int)LicenseDemandState.LicensingPending, (int)LicenseDemandStateReason.Recalculation),
                        string.Format(
                            "SourceProcess = '{0}' AND State NOT IN ({1}, {2})",
                            processId, (int)LicenseDemandState.NoAssignmentTargetFound, (int)LicenseDemandState.NotLicensed)));
            }
            else
            {
                cm = new UpdateQueryCommand(
                    DataSchemaHelper.LCMLicenseDemandClassStateId,
                     "State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
                     string.Format("{0} AS State, {1} AS Reason,'{2}' AS SourceProcess, 0 AS MissingLicensesCount, 0 AS AssignedLicensesCount", (int)LicenseDemandState.LicensingPending, (int)LicenseDemandStateReason.Recalculation, processId),
                     condition);

                UpdateQueryCommand subCommand;
                // ISNULL(OriginalLicenseModel, LicenseModel) restores the original model when one
                // was saved, and otherwise keeps the current one. OriginalLicenseModel is then
                // cleared.
                if (resetOriginalLicenseModel)
                {
                    subCommand = new UpdateQueryCommand(
                        DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                        "Ignored, IgnoreReason, BaseDemand, LicenseModel, OriginalLicenseModel",
                        "0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand, ISNULL(OriginalLicenseModel, LicenseModel) as LicenseModel, NULL as OriginalLicenseModel",
                        string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));
                }
                else
                {
                    subCommand = new UpdateQueryCommand(
                        DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                        "Ignored, IgnoreReason, BaseDemand",
                        "0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand",
                        string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));
                }

                cm.Add(subCommand);
            }

            cm.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

            // In the full-reset mode, demands consolidated under any of the stamped demands are
            // reset as well, so none keeps pointing at a base that is being recalculated.
            if (!ignoreRejectedDemands)
            {
                var demandCondition = string.Format("T(LCMLicenseDemandClassBase).BaseDemand.T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId);
                cm.Add(LicenseDemandManager.Instance.ResetConsolidatedDemands(processId, new Guid[0], demandCondition));
            }

            return cm;
        }

        /// <summary>
        /// Clears the Installation link on complex-system license entries whose inventory
        /// application lost its ReportedApplication, then deletes inventory application rows that
        /// have no ReportedApplication. The unlink is chained first so that no entry is left
        /// pointing at a deleted row.
        /// </summary>
        public void CleanupOrphanedOracleInstallations()
        {
            LogHelper.WriteLog("Started cleanup of orphaned Oracle innstallations", LogType.DEBUG);

            var orphanedOracleInstallationsCommand = new UpdateQueryCommand(
                DataSchemaHelper.ASMComplexSystemClassOracleLicenseEntryId,
                "Installation", "NULL AS Installation", "Installation IS NOT NULL AND Installation.ReportedApplication IS NULL");

            var orphanedOracleInstallationsCleanupCommand = new DeleteQueryCommand(DataSchemaHelper.SPSInventoryClassApplicationId, "ReportedApplication IS NULL");

            orphanedOracleInstallationsCommand.Add(orphanedOracleInstallationsCleanupCommand);

            DataLayerHelper.ExecuteCommand(orphanedOracleInstallationsCommand);

            LogHelper.LogDebug("Finished cleanup of orphaned Oracle installations.");
        }

        #region Private methods

        /// <summary>
        /// Loads the object ID and state of demands whose state is NULL and whose reason is
        /// Deleted. It counts and logs them, hands the loaded request to RemoveDemands and returns
        /// the count. An empty result gives 0 and a log line with 0.
        /// </summary>
        private int RemoveDemandsMarkedAsDeleted()
        {
            var fragmentRequestObj = new DataLayer.FragmentRequestBase(
                    "LCMLicenseDemandClassBase",
                    ColumnSelectOption.Select,
                    "[Expression-ObjectID] as ObjID, T(LCMLicenseDemandClassState).State AS ObjState")
            {
                Where = string.Format(
                            "T(LCMLicenseDemandClassState).State IS NULL AND T(LCMLicenseDemandClassState).Reason = {0}",
                            (int)LicenseDemandStateReason.Deleted),
            };

            fragmentRequestObj.SuppressSecurityColumns = true;
            fragmentRequestObj.SuppressTypeIDHelperColumn = true;
            fragmentRequestObj.Load();

            var affectedRecords = fragmentRequestObj.DataSet.Tables[fragmentRequestObj.SelectTableName].Rows.Count;

            LogHelper.LogInfo(string.Format("{0} demands were found with state NULL and Reason Deleted.", affectedRecords));

            LicenseDemandManager.Instance.RemoveDemands(fragmentRequestObj);

            return affectedRecords;
        }

        /// <summary>
        /// NotLicensed demands with a consolidation-related or Compliant reason but no BaseDemand,
        /// and PartiallyLicensed demands that still have a BaseDemand, are set to
        /// AwaitingLicenseAssignment/RequirementRejected and stamped. Then Ignored, IgnoreReason
        /// and BaseDemand are cleared on every stamped demand. For example, a
        /// NotLicensed/LowerLevelDemand demand whose base was deleted goes back to Awaiting.
        /// </summary>
        private CommandBase RecoveryBaseDemands(Guid processId)
        {
            var query = new UpdateQueryCommand(
                        DataSchemaHelper.LCMLicenseDemandClassStateId,
                        "State, Reason, SourceProcess",
                        string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.AwaitingLicenseAssignment, (int)LicenseDemandStateReason.RequirementRejected, processId),
                        string.Format(
						@"State = {0} AND Reason IN ({1}, {2}, {3}, {4})
						AND T(LCMLicenseDemandClassBase).BaseDemand IS NULL", (int)LicenseDemandState.NotLicensed, (int)LicenseDemandStateReason.LowerLevelDemand, (int)LicenseDemandStateReason.RequirementOutOfCompliance, (int)LicenseDemandStateReason.RequirementIgnoredByConsolidation, (int)LicenseDemandStateReason.Compliant));

            var subCommand = new UpdateQueryCommand(
                        DataSchemaHelper.LCMLicenseDemandClassStateId,
                        "State, Reason, SourceProcess",
                        string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.AwaitingLicenseAssignment, (int)LicenseDemandStateReason.RequirementRejected, processId),
                        string.Format("State = {0} AND T(LCMLicenseDemandClassBase).BaseDemand IS NOT NULL", (int)LicenseDemandState.PartiallyLicensed));

            query.Add(subCommand);

            var secondSubCommand = new UpdateQueryCommand(
                DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                "Ignored, IgnoreReason, BaseDemand",
                "0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand",
                string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

            query.Add(secondSubCommand);

            return query;
        }

        /// <summary>
        /// Stamps demands ignored by suite consolidation whose base is invalid in one of three
        /// ways, then chains ResetConsolidatedDemands on those stamped rows. The three ways are:
        /// the base is missing, ignored or not a suite of this demand's software; the base is on
        /// another target without the Single-consolidation user and asset exception; or the base's
        /// state is too low.
        /// </summary>
        private CommandBase ResetInvalidConsolidatedDemandsBySoftwareSuites(Guid processId)
        {
            var condMissingBasedDemand = string.Format(@"Reason = {0} AND
					T(LCMLicenseDemandClassBase)[
						BaseDemand IS NULL
						OR BaseDemand.Ignored = 1	
						OR NOT Exists(Subquery([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2] as s, s.id, s.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software AND s.IncludedIntoSuite = base.T(LCMLicenseDemandClassBase).BaseDemand.Software))
					 ]", (int)LicenseDemandStateReason.RequirementIgnoredByConsolidation);

            var condInvalidBaseDemand = string.Format(@"Reason = {0} AND
					T(LCMLicenseDemandClassBase)[
						(BaseDemand.Target <> Target 
							AND NOT (BaseDemand.LicenseModel.ConsolidationType = {1} AND 
										(Target.T(SPSAssetClassBase).AssignedUser.T(LCMDemandEntityClassBase).ID <> BaseDemand.Target
											OR Target.T(SPSUserClassBase).ID = BaseDemand.Target.T(SPSAssetClassBase).AssignedUser
										)
									)
						)
					 ]", (int)LicenseDemandStateReason.RequirementIgnoredByConsolidation, LicenseModelConsolidationType.Single);

            // A base demand with no state counts as 0. Any state at or below
            // AwaitingLicenseAssignment by numeric enum order, or NoAssignmentTargetFound,
            // invalidates the consolidation.
            var condInvalidBaseDemandState = string.Format(@"Reason = {0} AND
					T(LCMLicenseDemandClassBase)[
						ISNULL(BaseDemand.T(LCMLicenseDemandClassState).State, 0) <= {1} 
						OR BaseDemand.T(LCMLicenseDemandClassState).State = {2}
					 ]", (int)LicenseDemandStateReason.RequirementIgnoredByConsolidation, (int)LicenseDemandState.AwaitingLicenseAssignment, (int)LicenseDemandState.NoAssignmentTargetFound);

            var query = new UpdateQueryCommand(
                       DataSchemaHelper.LCMLicenseDemandClassStateId,
                       "SourceProcess",
                       string.Format("'{0}' AS SourceProcess", processId),
                       condMissingBasedDemand);

            var invalidBaseDemandCommand = new UpdateQueryCommand(
                   DataSchemaHelper.LCMLicenseDemandClassStateId,
                    "SourceProcess",
                    string.Format("'{0}' AS SourceProcess", processId),
                    condInvalidBaseDemand);

            query.Add(invalidBaseDemandCommand);

            var invalidBaseDemandStateCommand = new UpdateQueryCommand(
                   DataSchemaHelper.LCMLicenseDemandClassStateId,
                   "SourceProcess",
                   string.Format("'{0}' AS SourceProcess", processId),
                   condInvalidBaseDemandState);

            query.Add(invalidBaseDemandStateCommand);

            query.Add(LicenseDemandManager.Instance.ResetConsolidatedDemands(processId, new Guid[0], string.Format("SourceProcess = '{0}'", processId)));

            return query;
        }

        /// <summary>
        /// Demands ignored as not relevant for hosting, and not ignored as remote usage, are reset
        /// when their target is no longer listed as a server for the demand's software in
        /// SPSSoftwareClassADGroup. The demands are then activated.
        /// </summary>
        internal void ResetInvalidConsolidatedHostingOnlyDemands()
        {
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                var condInvalidHostingOnlyBaseDemand = string.Format(@"Reason = {0} AND
						EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID]
							AND d.IgnoredAsRemoteUsage = 0
							AND NOT Exists(Subquery([SPSSoftwareClassADGroup] as s, s.id, 
									s.Server.T(LCMDemandEntityClassBase).ID = d.Target AND 
									s.[Expression-ObjectID] = d.Software.[Expression-ObjectID])) 
						))", (int)LicenseDemandStateReason.IgnoredAsNotRelevantForHosting);

                var command = LicenseDemandManager.Instance.ResetConsolidatedDemands(
                    localSessionId,
                    new Guid[0],
                    condInvalidHostingOnlyBaseDemand);

                DataLayerHelper.ExecuteCommand(command);

                BizlogicProcessManager.ActivateDemandWithinProcess(localSessionId);
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }
        }

        /// <summary>
        /// With no argument, applies to all software: Guid.Empty leads to an empty filter.
        /// </summary>
        internal void ResetInvalidConsolidatedByDowngradesDemands()
        {
            this.ResetInvalidConsolidatedByDowngradesDemands(Guid.Empty);
        }

        /// <summary>
        /// A non-empty id narrows the reset to demands for that software object. Guid.Empty means
        /// no narrowing.
        /// </summary>
        internal void ResetInvalidConsolidatedByDowngradesDemands(Guid softwareObjId)
        {
            var additionalDemandFilter = softwareObjId != Guid.Empty
                ? string.Format("Software.[Expression-ObjectID] = '{0}'", softwareObjId)
                : string.Empty;

            this.ResetInvalidConsolidatedByDowngradesDemands(additionalDemandFilter);
        }

        /// <summary>
        /// Unlike the Guid overload, a null or empty set returns without doing anything rather than
        /// applying to all software.
        /// </summary>
        internal void ResetInvalidConsolidatedByDowngradesDemands(IEnumerable<Guid> softwareIdSet)
        {
            var idSet = softwareIdSet != null ? softwareIdSet.ToList() : null;

            if (idSet == null || !idSet.Any()) return;

            var filter = DataLayerHelper.BuildInCondition("Software.ID", idSet);
            this.ResetInvalidConsolidatedByDowngradesDemands(filter);
        }

        internal void ResetInvalidConsolidatedByDowngradesDemands(string additionalDemandFilter)
        {
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                // The filter is joined with " AND" so that it precedes the parenthesized OR group.
                // For example, it yields "Software.[Expression-ObjectID] = 'g' AND (...)".
                additionalDemandFilter = string.IsNullOrEmpty(additionalDemandFilter) ? string.Empty : (additionalDemandFilter + " AND");

                // A demand ignored because downgrades satisfy its base rule is reset when any link
                // in that chain breaks. This covers the software no longer allowing consolidation
                // by downgrades, a missing or other-target base, a base not PartiallyLicensed or
                // Licensed, and no remaining relation that makes licenses of this software valid
                // for the base's software.
                var condInvalidDowngradeBaseDemand = string.Format(
                    @"Reason = {0} AND 
					T(LCMLicenseDemandClassBase)[
						{1}
						(Software.T(SPSApplicationUsageClassSettings).ConsolidationByDowngrades <> 1
						OR BaseDemand IS NULL
						OR BaseDemand.Target <> Target 
						OR BaseDemand.T(LCMLicenseDemandClassState).State IS NULL
						OR BaseDemand.T(LCMLicenseDemandClassState).State NOT IN ({2}, {3})
						OR NOT Exists(Subquery([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] as sd, sd.id, sd.LicensesValidFrom = base.T(LCMLicenseDemandClassBase).Software AND sd.LicensesValidFor = base.T(LCMLicenseDemandClassBase).BaseDemand.Software))
						)
					 ]",
                    (int)LicenseDemandStateReason.IgnoredAsBaseDemandRuleSatisfiedByDowngrades, //p0
                    additionalDemandFilter, //p1
                    (int)LicenseDemandState.PartiallyLicensed, //p2
                    (int)LicenseDemandState.Licensed); //p3

                var command = LicenseDemandManager.Instance.ResetConsolidatedDemands(
                    localSessionId,
                    new Guid[0],
                    condInvalidDowngradeBaseDemand);

                DataLayerHelper.ExecuteCommand(command);

                BizlogicProcessManager.ActivateDemandWithinProcess(localSessionId);
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }
        }

        /// <summary>
        /// Uses two sessions. The first marks Licensed demands holding a non-roaming assignment to
        /// a license for other software, where that license disallows downgrades or no validity
        /// relation covers the pair. The second is the session for the reset and activation of
        /// those marked demands. The marker session is always unregistered in finally; the reset
        /// session is unregistered only on failure.
        /// </summary>
        internal void ResetDemandsWithInvalidDowngradeEntitlements(Guid softwareObjId)
        {
            var localResetSessionId = ProcessSessionManager.RegisterProcess();
            var resetSessionIdForAffectedDemands = ProcessSessionManager.RegisterProcess();

            try
            {
                /*

                * find entitlements that have source demand software != to this target demand software 
                  where this target demand is currently licensed by this entitlement
                * that license do not allow downgrade from source demand software to this target demand software (by license.AllowsDowngrades and license.Software = targetDemand.Software relation).

                */

                const string invalidDowngradeLicensedTargetDemand = @"UPDATE ds
										SET SourceProcess = @MarkSourceProcess
									FROM [LCMLicenseDemandClassState] AS ds  
									INNER JOIN [LCMLicenseDemandClassBase] AS d ON ds.[Expression-ObjectID] = d.[Expression-ObjectID] 
									INNER JOIN [LCMLicenseDemandClassLicenseAssignment] da on da.[Roaming] = 0 AND da.[Expression-ObjectID] = ds.[Expression-ObjectID]  
									INNER JOIN [SPSAssetClassLicense] AS l ON da.[AssignedLicense] = l.[ID] 
									WHERE ds.[State] = {0} 
										AND l.[Software] <> d.[Software]
										AND (
											l.AllowDowngrades = 0 OR
											NOT EXISTS( 
												(SELECT sdr.[ID] 
												FROM [dbo].[SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] sdr  
												WHERE sdr.[LicensesValidFrom] = d.[Software] AND sdr.[LicensesValidFor] = l.[Software]))
										)";

                var markAsProcessedDemandCondition = string.Format("SourceProcess = '{0}'", resetSessionIdForAffectedDemands);

                var markAsProcessedCommand = new DirectDbCommand(markDemandCommand =>
                {
                    markDemandCommand.AddParameter("@MarkSourceProcess", resetSessionIdForAffectedDemands);
                    // The state value is formatted into the SQL text, while the marker session id
                    // goes in as a parameter.
                    markDemandCommand.CommandText = string.Format(invalidDowngradeLicensedTargetDemand, (int)LicenseDemandState.Licensed);
                });

                markAsProcessedCommand.Add(this.ResetDemands(localResetSessionId, markAsProcessedDemandCondition, false, false));

                DataLayerHelper.ExecuteCommand(markAsProcessedCommand);
                BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(localResetSessionId), new DemandActivationDescriptor(localResetSessionId));
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(localResetSessionId);
                throw;
            }
            finally
            {
                ProcessSessionManager.UnregisterProcess(resetSessionIdForAffectedDemands);
            }
        }

        /// <summary>
        /// Same overload chain as ResetInvalidConsolidatedByDowngradesDemands. The filters use the
        /// "d." prefix because they are placed inside a subquery that aliases the demand as d.
        /// </summary>
        internal void ResetDemandsThatCanBeConsolidatedByDowngrades()
        {
            this.ResetDemandsThatCanBeConsolidatedByDowngrades(Guid.Empty);
        }

        internal void ResetDemandsThatCanBeConsolidatedByDowngrades(Guid softwareObjId)
        {
            var additionalDemandFilter = softwareObjId != Guid.Empty
                ? string.Format("d.Software.[Expression-ObjectID] = '{0}'", softwareObjId)
                : string.Empty;

            this.ResetDemandsThatCanBeConsolidatedByDowngrades(additionalDemandFilter);
        }

        internal void ResetDemandsThatCanBeConsolidatedByDowngrades(IEnumerable<Guid> softwareIdSet)
        {
            var idSet = softwareIdSet != null ? softwareIdSet.ToList() : null;

            // A null or empty set does nothing, whereas Guid.Empty in the overload above applies
            // the reset to all software.
            if (idSet == null || !idSet.Any()) return;

            var filter = DataLayerHelper.BuildInCondition("d.Software.ID", idSet);
            this.ResetDemandsThatCanBeConsolidatedByDowngrades(filter);
        }

        internal void ResetDemandsThatCanBeConsolidatedByDowngrades(string additionalDemandFilter)
        {
            var localSessionId = ProcessSessionManager.RegisterProcess();

            try
            {
                // Prepended with "AND " because the filter follows the ObjectID join condition
                // inside the subquery.
                additionalDemandFilter = string.IsNullOrEmpty(additionalDemandFilter) ? string.Empty : "AND " + additionalDemandFilter;

                // Selects PartiallyLicensed or Licensed demands whose software allows
                // consolidation by downgrades and that do not prevent consolidation. There must
                // also be another demand on the same target, in one of those two states, for
                // software this demand's licenses are valid for. Resetting them lets activation
                // consolidate them.
                var stateCond = string.Format(
                    @"State IN ({0}, {1})
				AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
					d.[Expression-ObjectID] = base.[Expression-ObjectID]
					{2}
					AND ISNULL(d.PreventConsolidation, 0) <> 1
					AND d.Software.T(SPSApplicationUsageClassSettings).ConsolidationByDowngrades = 1
					AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase AS baseDemand, baseDemand.ID, 
							baseDemand.Target = d.Target
							AND baseDemand.T(LCMLicenseDemandClassState).State IN ({3}, {4})
							AND EXISTS(SUBQUERY([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] as sd, sd.ID, 
										sd.LicensesValidFrom = d.Software AND sd.LicensesValidFor = baseDemand.Software))
							))
				))",
                    (int)LicenseDemandState.PartiallyLicensed,
                    (int)LicenseDemandState.Licensed,
                    additionalDemandFilter,
                    (int)LicenseDemandState.PartiallyLicensed,
                    (int)LicenseDemandState.Licensed);

                var command = this.ResetDemands(localSessionId, stateCond, false, false);
                DataLayerHelper.ExecuteCommand(command);

                BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(localSessionId), new DemandActivationDescriptor(localSessionId));
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(localSessionId);
                throw;
            }
        }

        /// <summary>
        /// Licenses with no base-license link are set to Active/BaseLicenseDeleted and stamped.
        /// Their validation fields are zeroed and their assignments removed. The base-license rows
        /// with an empty BaseLicense are deleted last, after they have been used to pick the
        /// licenses.
        /// </summary>
        private CommandBase RecoveryUpdateLicenses(Guid processId)
        {
            var query = new UpdateQueryCommand(
                        DataSchemaHelper.SPSAssetClassLicenseStateId,
                        "State, Reason, SourceProcess",
                        string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseState.Active, (int)LicenseStateReason.BaseLicenseDeleted, processId),
                        @"T(SPSAssetClassLicenseBaseLicense).=BaseLicense IS NULL");

            var subCommand = new UpdateQueryCommand(
                        DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"),
                        "ValidationResult, ValidationDetails",
                        string.Format("{0} AS ValidationResult, {1} AS ValidationDetails", 0, 0),
                        string.Format("T(SPSAssetClassLicenseState).SourceProcess = '{0}'", processId));

            query.Add(subCommand);

            query.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));

            var deleteCommand = new DeleteQueryCommand(
                DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseBaseLicense"),
                "BaseLicense IS NULL");

            query.Add(deleteCommand);

            return query;
        }

        /// <summary>
        /// Sums each license's assignment counts, treating a NULL Count as 0. Selected licenses are
        /// FullyAssigned ones with no assignment rows, or those with reason OverAssigned. A
        /// selected license whose sum is exactly 0 becomes PartiallyAssigned/OverAssigned; every
        /// selected row is stamped. For example, two assignments with NULL counts sum to 0. License
        /// statistics for the stamp are recalculated afterwards.
        /// </summary>
        private CommandBase RecoveryLicenses(Guid processId)
        {
            var query = string.Format(
                       @"
								UPDATE b
								SET 
									State = CASE  
									   WHEN ad.AssignedCount = 0 THEN {0}
									   ELSE State
									END,
									Reason = CASE  
									   WHEN ad.AssignedCount = 0 THEN {1}
									   ELSE Reason
									END,
									SourceProcess = '{2}'	
								FROM SPSAssetClassLicense l with (nolock)
								LEFT JOIN (
									SELECT AssignedLicense, ISNULL(SUM(ISNULL([Count], 0)), 0) as AssignedCount
									FROM LCMLicenseDemandClassLicenseAssignment a with (nolock)
									GROUP BY AssignedLicense
								) ad ON l.ID = ad.AssignedLicense
								INNER JOIN SPSAssetClassLicenseState b with (nolock) ON l.[Expression-ObjectID] = b.[Expression-ObjectID] 
								WHERE (b.State = {3} AND ad.AssignedLicense IS NULL) OR b.Reason = {1}",
                        (int)LicenseState.PartiallyAssigned,
                        (int)LicenseStateReason.OverAssigned,
                        processId,
                        (int)LicenseState.FullyAssigned);

            var command = new DirectDbCommand(query);
            command.Add(License.LicenseManager.Instance.GetRecalculateStatisticsQuery(processId));

            return command;
        }

        /// <summary>
        /// Demands holding an assignment with no license become
        /// PartiallyLicensed/AssignedLicensesMismatch and are stamped. Those assignment rows are
        /// then deleted, and demand and software statistics are recalculated for the stamp.
        /// </summary>
        private CommandBase RecoveryLicenseDemandAssignments(Guid processId)
        {
            var query = new UpdateQueryCommand(
                        DataSchemaHelper.LCMLicenseDemandClassStateId,
                        "State, Reason, SourceProcess",
                        string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.PartiallyLicensed, (int)LicenseDemandStateReason.AssignedLicensesMismatch, processId),
                        @"T(LCMLicenseDemandClassLicenseAssignment).=AssignedLicense IS NULL");

            var subCommand = new DeleteQueryCommand(
                DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassLicenseAssignment"),
                "AssignedLicense IS NULL");

            query.Add(subCommand);

            var recalcLicenseDemandCommand = LicenseDemandStatistics.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(query, recalcLicenseDemandCommand);

            var recalcSoftwareCommand = Software.Instance.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(query, recalcSoftwareCommand);

            return query;
        }

        /// <summary>
        /// Rows in state AutoCreateLicense whose ReportAs is empty are moved to Hidden with the
        /// FingerprintWithoutReportAsApplication reason and stamped.
        /// </summary>
        private CommandBase RecoveryFingerprints(Guid processId)
        {
            return new UpdateQueryCommand(
                DataSchemaHelper.SPSAssetClassLicenseStateId,
                "State, Reason, SourceProcess",
                string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", ApplicationState.Hidden, ApplicationStateReason.FingerprintWithoutReportAsApplication, processId),
                string.Format(@"T(SPSApplicationClassBase).=ReportAs IS NULL AND State = {0}", ApplicationState.AutoCreateLicense));
        }

        /// <summary>
        /// PartiallyAssigned or FullyAssigned licenses with no software become
        /// Active/SoftwareUnknown. Demands assigned to such licenses become
        /// PartiallyLicensed/AssignedLicensesMismatch, and those assignments are deleted. Software,
        /// demand and license statistics are then recalculated for the stamp.
        /// </summary>
        private CommandBase RecoveryLicensesWithoutSoftware(Guid processId)
        {
            var command = new UpdateQueryCommand(
                DataSchemaHelper.SPSAssetClassLicenseStateId,
                "State, Reason, SourceProcess",
                string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseState.Active, (int)LicenseStateReason.SoftwareUnknown, processId),
                string.Format(@"T(SPSAssetClassLicenseState).State IN ({0}, {1}) AND T(SPSAssetClassLicense).=Software IS NULL", (int)LicenseState.PartiallyAssigned, (int)LicenseState.FullyAssigned));

            var cmd = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassStateId,
                "State, Reason, SourceProcess",
                string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.PartiallyLicensed, (int)LicenseDemandStateReason.AssignedLicensesMismatch, processId),
                @"T(LCMLicenseDemandClassLicenseAssignment).=AssignedLicense.=Software IS NULL");

            command.Add(cmd);

            var subCommand = new DeleteQueryCommand(
                DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassLicenseAssignment"),
                "AssignedLicense.=Software IS NULL");

            command.Add(subCommand);

            command.Add(Software.Instance.GetRecalculateStatisticsQuery(processId));
            command.Add(LicenseDemandStatistics.GetRecalculateStatisticsQuery(processId));
            command.Add(License.LicenseManager.Instance.GetRecalculateStatisticsQuery(processId));

            return command;
        }

        private void RecoveryDemandsWithoutSoftware()
        {
            // Runs immediately instead of returning a command, so PostProcessDeletedSoftware calls
            // it after the stamped commands have run.
            LicenseDemandManager.Instance.RemoveDemands("Software IS NULL");
        }

        private bool IsDemandType(Guid typeID)
        {
            // Used by ActivateObject to choose the demand branch; only the exact demand type id
            // matches.
            return typeID == DataSchemaHelper.LCMLicenseDemandTypeId;
        }

        private bool IsLicenseType(Guid typeID)
        {
            return typeID == DataSchemaHelper.SPSAssetTypeLicenseId;
        }

        /// <summary>
        /// Relocates installation-based and target-based demands to their correct tenants,
        /// collecting the moved ids in a set that drops duplicates. If any demand moved, tenants
        /// are enabled for those ids. Only when nothing moved are invalid tenant demands removed
        /// and demands created.
        /// </summary>
        private void ResetDemandsWithInconsistentOwners()
        {
            var relocatedDemandIdSet = new HashSet<Guid>();

            var installationDemandManager = new MultiTenancyInstallationDemandManager();
            var relocatedIdSet = installationDemandManager.RelocateDemands(false);
            relocatedDemandIdSet.UnionWith(relocatedIdSet);

            var targetDemandManager = new MultiTenancyTargetDemandManager();
            relocatedIdSet = targetDemandManager.RelocateDemands(false);
            relocatedDemandIdSet.UnionWith(relocatedIdSet);

            if (relocatedDemandIdSet.Any())
            {
                MultiTenancyManager.Instance.EnableTenants(new MultiTenancyInfo(relocatedDemandIdSet.ToArray()));
            }
            else
            {
                MultiTenancyManager.Instance.RemoveInvalidDemands();
                MultiTenancyManager.Instance.CreateDemands();
            }
        }

        #endregion

        /// <summary>
        /// Runs software balancing: synchronizes the metering inventory
        /// and classifies fingerprints.
        /// </summary>
        public void BalanceLicenses()
        {
            // Each step catches and logs its own exceptions, so fingerprint classification still
            // runs when the inventory sync fails.
            this.SyncMeteringInventory();
            this.ClassifyFingerprints();
        }

        /// <summary>
        /// The service is resolved from the container at call time. Errors, including resolution
        /// failures, are logged and not rethrown.
        /// </summary>
        private void SyncMeteringInventory()
        {
            try
            {
                var meteringInventoryService = ContainerFactory.Resolver.Get<IMeteringInventoryService>();
                meteringInventoryService.SyncMeteringInventory();
            }
            catch (Exception e)
            {
                LogHelper.Log.Error("Exception occurred during async processing.", e);
            }
        }

        /// <summary>
        /// Same pattern as SyncMeteringInventory: resolve the service, run it, and log any
        /// exception instead of propagating it.
        /// </summary>
        private void ClassifyFingerprints()
        {
            try
            {
                var fingerprintApplicationService = ContainerFactory.Resolver.Get<IFingerprint>();
                fingerprintApplicationService.ClassifyFingerprints();
            }
            catch (Exception e)
            {
                LogHelper.Log.Error("Exception occurred during async processing.", e);
            }
        }
    }
}
