/*
 * Repairs license demands whose stored state no longer fits the current license model settings,
 * consolidation rules or count expressions. Most steps build a filter condition as text in the
 * data layer's query language. They register a process session to get a process id and run a reset
 * command tagged with that id through RecoveryObjectsManager or LicenseDemandManager. They then
 * ask ProcessManager to activate the licenses and demands created under that id. When a command
 * throws, the session is unregistered before the exception is rethrown or logged, and no
 * activation is attempted for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Single shared instance reached through Instance. The private constructor and the nested
    /// SingletonProvider holder mean no other instance can be created from outside.
    /// </summary>
    public class LicenseModelRecovery
    {
        /// <summary>
        /// Stays null unless ProcessManager is assigned, in which case the getter falls back to
        /// BizLogicProcessManager.Instance.
        /// </summary>
        private IBizlogicProcessManager _processManager;

        /// <summary>
        /// Private so the only instance is the one held by SingletonProvider.
        /// </summary>
        private LicenseModelRecovery()
        {
        }

        public static LicenseModelRecovery Instance
        {
            // Returns the static readonly field of the nested holder class, so every caller gets
            // the same object.
            get { return SingletonProvider._instance; }
        }

        /// <summary>
        /// Runs the recovery steps in a fixed order: second-copy resets, then
        /// consumer-consolidation resets, then license model change resets, and finally
        /// device-based demand removal followed by creation. Each step is passed as a delegate to
        /// ExecuteWithoutThrowException rather than called directly.
        /// </summary>
        public void ResetInvalidDemands()
        {
            LogHelper.LogDebug("Reset invalid demands for license model");

            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(ResetDemandsConsolidatedAsSecondCopy);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(ResetDemandsThatCanBeConsolidatedAsSecondCopy);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(ResetDemandsThatCanBeConsolidatedByConsumer);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(ResetDemandsConsolidatedByConsumer);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(ResetDemandsWhenChangeLicenseModelSettingsActivated);
            // Invalid device-based demands are removed before new ones are created, so the
            // creation step works on the cleaned-up set.
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(DeviceBaseDemandsManager.Instance.RemoveInvalidDemands);
            ProcessExecutionContext.Instance.ExecuteWithoutThrowException(DeviceBaseDemandsManager.Instance.CreateDemands);
        }

        /// <summary>
        /// Virtual and settable so another process manager can replace the default; assigning null
        /// makes the getter return BizLogicProcessManager.Instance again.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public virtual IBizlogicProcessManager ProcessManager
        {
            get { return _processManager ?? BizLogicProcessManager.Instance; }
            set { _processManager = value; }
        }

        /// <summary>
        /// Resets demands with reason ProtectiveLicense when they no longer have an eligible
        /// consumer, and protective demands that no demand source refers to. Both resets share one
        /// process id and run as a single chained command, after which the demands created under
        /// that id are activated.
        /// </summary>
        private void ResetDemandsConsolidatedByConsumer()
        {
            // Status lists come from global configuration and are rendered with InList() into the
            // query text; person statuses are used only for the Consolidated check.
            var relevantAssetStatuses = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses;
            var relevantPersonStatuses = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses;

            // This fragment deliberately leaves an AND group, a NOT EXISTS and a SUBQUERY open and
            // ends with a dangling OR. The three fragments appended at the call below must follow
            // it in this order, and checkForAssets supplies the closing parentheses.
            string demandHasEligibleConsumerCondition = string.Format(@"Reason = {0} 
					AND (NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
							ISNULL(d.Manual, 0) = 0 AND ( 
								d.BaseDemand.Target.UsedInTypeASMComplexSystemType IS NOT NULL OR ", DemandStateReasons.ProtectiveLicense);

            // Registered before the try so the catch can unregister it. On success the session
            // stays alive because the activation at the end needs the same id.
            var processId = ProcessSessionManager.RegisterProcess();

            try
            {
                // Eligible consumer for consolidation types None and ConsolidatedPerTreeStructure.
                // The target's host must exist and have a relevant state, and its role must not
                // depend on power or its power state must be active. No license in Planning or
                // Ordered state may be restricted to this target for the same software, or for a
                // downgrade-valid software.
                string checkForConsumerInStatuses = string.Format(@"
							(d.LicenseModel.ConsolidationType IN ({0}, {1}) 
							AND d.Target.T(SPSComputerClassBase).Host[ID IS NOT NULL AND (T(SPSCommonClassBase).State IN {2} AND (ComputerRole.DependsOnPowerStatus = 0 OR PowerState.Active = 1) )]
							AND NOT EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as dr, 
									dr.id, dr.Licenses = d.Target 
                                        AND (dr.RestrictedOnDevices.Software = d.Software OR (dr.RestrictedOnDevices.AllowDowngrades = 1 AND dr.RestrictedOnDevices.Software.LicensesValidFor.ID = d.Software ))
										AND dr.RestrictedOnDevices.T(SPSAssetClassLicenseState).State IN ({3},{4})
									))
							)",
                    (int)DemandConsolidationType.None,
                    (int)DemandConsolidationType.ConsolidatedPerTreeStructure,
                    relevantAssetStatuses.InList(),
					AssetManagement.AssetClasses.LicenseState.Status.Planning,
					AssetManagement.AssetClasses.LicenseState.Status.Ordered);



                // Eligible consumer for Consolidated: the target is a computer whose assigned user
                // has one of the configured person statuses.
                string checkForPersonInStatuses = string.Format(@"
							OR (d.LicenseModel.ConsolidationType = {0} AND d.Target.UsedInTypeSPSComputerType IS NOT NULL AND d.Target.T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).State IN {1})
							", (int)DemandConsolidationType.Consolidated, relevantPersonStatuses.InList());

                // Eligible consumer for user targets of None, ConsolidatedPerTreeStructure or
                // ConsolidatedPerUser: some asset assigned to that user must have a relevant
                // state. For ConsolidatedPerUser the asset's own state is checked. For the other
                // two types the host state is checked, falling back to the asset's own state
                // through ISNULL when there is no host. The trailing parentheses close the groups
                // opened in demandHasEligibleConsumerCondition.
                string checkForAssets = string.Format(@"
							OR (d.LicenseModel.ConsolidationType IN ({0}, {1}, {2}) AND d.Target.UsedInTypeSPSUserType IS NOT NULL
								AND EXISTS(Subquery(SPSAssetClassBase as ass, ass.ID, ass.AssignedUser.[Expression-ObjectID] = d.Target.UsedInTypeSPSUserType
										AND ((d.LicenseModel.ConsolidationType = {2} AND ass.T(SPSCommonClassBase).State in {3})
											OR (d.LicenseModel.ConsolidationType IN ({0}, {1}) AND ISNULL(ass.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).State, ass.T(SPSCommonClassBase).State) in {3})
										) 
									)) 
								)
							)
							)) 
							)", (int)DemandConsolidationType.None,
                    (int)DemandConsolidationType.ConsolidatedPerTreeStructure,
                    (int)DemandConsolidationType.ConsolidatedPerUser,
                    relevantAssetStatuses.InList());

                // Protective demands that no LCMLicenseDemandClassSource names as its
                // SourceDemand, meaning nothing depends on them any more.
                string reason = string.Format(@"Reason = {0} AND 
						NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as cd, cd.id, cd.SourceDemand.[Expression-ObjectID] = base.[Expression-ObjectID]))",
                    DemandStateReasons.ProtectiveLicense);

                // The second reset is chained onto the first command so both execute in one
                // ExecuteCommand call under the same process id; the empty Guid array places no
                // restriction on demand ids.
                var command = LicenseDemandManager.Instance.ResetConsolidatedDemands(processId, new Guid[0], demandHasEligibleConsumerCondition + checkForConsumerInStatuses + checkForPersonInStatuses + checkForAssets);
                command.Add(LicenseDemandManager.Instance.ResetConsolidatedDemands(processId, new Guid[0], reason));
                DataLayerHelper.ExecuteCommand(command);
            }
            catch
            {
                // On failure the session is dropped and the exception rethrown, so the activation
                // step below is skipped.
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            // Activate newly created LicenseDemands
            ProcessManager.ActivateObjectWithinProcess(
                new DemandActivationDescriptor(processId));
        }

        /// <summary>
        /// Resets automatic, consolidation-allowed demands that could now be consolidated by a
        /// consumer. One shared prefix is combined with three consolidation-type tails; all three
        /// resets run as one command, and then new licenses and demands are activated.
        /// </summary>
        private void ResetDemandsThatCanBeConsolidatedByConsumer()
        {
            var processId = ProcessSessionManager.RegisterProcess();

            // Shared prefix: state above Obsolete, neither application usage modifier, not manual
            // and PreventConsolidation not set. It leaves an EXISTS(SUBQUERY( open that each tail
            // closes with its final "))".
            string demandsCanBeConsolidatedConditions = string.Format(@"State > {0} AND State Not IN ({1}, {2}) 
								AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
													d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
													ISNULL(d.Manual, 0) = 0 AND
													ISNULL(d.PreventConsolidation, 0) = 0 AND
											",
                DemandStates.Obsolete,
                DemandStateModifier.ApplicationUsageOpen,
                DemandStateModifier.ApplicationUsageClosed);

            // Tail for None and ConsolidatedPerTreeStructure: the target has a host, and the
            // demand has no license assignment whose assigned license is restricted to devices.
            string checkForDevicesWithoutLicenseCondition = string.Format(@"
					d.LicenseModel.ConsolidationType IN ({0}, {1}) AND d.Target.T(SPSComputerClassBase).Host IS NOT NULL
					AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassLicenseAssignment as a, a.ID, 
						a.[Expression-ObjectID] = base.[Expression-ObjectID]
						AND EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as dr, 
									dr.id, dr.RestrictedOnDevices = a.AssignedLicense))
						))
					))",
                (int)DemandConsolidationType.None, 
				(int)DemandConsolidationType.ConsolidatedPerTreeStructure);

            // Tail for Consolidated: only requires the target to be a computer.
            string checkForUsersWithoutLicenseCondition = string.Format(@"
					d.LicenseModel.ConsolidationType = {0} AND d.Target.UsedInTypeSPSComputerType IS NOT NULL
							))",
                (int)DemandConsolidationType.Consolidated);

            // Tail for None, ConsolidatedPerTreeStructure and ConsolidatedPerUser: only requires
            // the target to be a user.
            string checkForMissingLicensesCondition = string.Format(@"
					d.LicenseModel.ConsolidationType IN ({0}, {1}, {2}) AND d.Target.UsedInTypeSPSUserType IS NOT NULL
							))",
                (int)DemandConsolidationType.None, 
				(int)DemandConsolidationType.ConsolidatedPerTreeStructure,
                (int)DemandConsolidationType.ConsolidatedPerUser);

            try
            {
                // ResetDemands chains the three resets into one command under the same process id
                // and executes it once.
                ResetDemands(processId, demandsCanBeConsolidatedConditions + checkForDevicesWithoutLicenseCondition,
                               demandsCanBeConsolidatedConditions + checkForUsersWithoutLicenseCondition,
                               demandsCanBeConsolidatedConditions + checkForMissingLicensesCondition);
            }
            catch 
            {
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            // Activate newly created licenses and demands
            ProcessManager.ActivateObjectWithinProcess(
                new LicenseActivationDescriptor(processId), 
				new DemandActivationDescriptor(processId));
        }

        /// <summary>
        /// Runs the count-expression repair for every license model that has at least one demand.
        /// Statistics are recalculated once up front, and activation is deferred until every model
        /// has been processed.
        /// </summary>
        public void ResetDemandsWithInconsistentCountExpression()
        {
            LogHelper.LogInfo("Run reset LRQs with inconsistent count expression.");

            // Make sure the statistics are recalculated 
            // to prevent false positives when running this process
            StoredProcedureDbHelper.RecalculateAllDemandsStatistics();

            // Only Id and CountExpression are loaded because those are the only values the
            // per-model call needs.
            var licenseModels = 
                LicenseModelRepository.GetLicenseModels("Id, CountExpression",
                                                        "EXISTS(SUBQUERY(LCMLicenseDemandClassBase as demand, demand.ID, demand.LicenseModel = base.ID))");

            var processIds = new List<Guid>();

            foreach (var licenseModel in licenseModels)
            {
                // An empty id array repairs the whole model in one pass. The flag is false because
                // statistics were already recalculated above.
                var processId = ResetDemandsWithInconsistentCountExpression(
                    licenseModel.Id, licenseModel.CountExpression, new Guid[0], false);

                // The id is collected even when the call logged a parser exception, because the
                // call returns it in that case too.
                processIds.Add(processId);
            }

            // Activate newly created Licenses and Demands
            foreach (var processId in processIds)
            {
                // Licenses and demands are activated per model, only after all resets have run.
                ProcessManager.ActivateObjectWithinProcess(
                    new LicenseActivationDescriptor(processId),
                    new DemandActivationDescriptor(processId));
            }
        }

        /// <summary>
        /// Repairs demand counts for one model, either for all its demands (empty demandObjIds) or
        /// in chunks of 50 ids. Each chunk runs the count repair and then resets the demands
        /// stamped with this process id. The process id is returned for later activation; the
        /// caller activates it, this method does not.
        /// </summary>
        internal Guid ResetDemandsWithInconsistentCountExpression(Guid licenseModelId, string countExpression, Guid[] demandObjIds, bool recalculateServerStatistics = true)
        {
            var processId = ProcessSessionManager.RegisterProcess();
            // Chunk size for the IN condition. For example, 120 ids give chunks of 50, 50 and 20,
            // so three commands run and the loop ends when currentIndex reaches 120.
            var chunkCount = 50;
            var currentIndex = 0;

            try
            {
                // Parse chunks of LRQs whose 'Count' fields don't match their count expression
                while (currentIndex < demandObjIds.Length || demandObjIds.Length == 0)
                {
                    var demandObjIdsToReset = new List<Guid>();

                    for (var i = 0; i < chunkCount && currentIndex < demandObjIds.Length;
                         i++)
                    {
                        demandObjIdsToReset.Add(demandObjIds[currentIndex]);
                        currentIndex++;
                    }

                    // Statistics are recalculated only for the first chunk, because the flag is
                    // cleared below after each execution.
                    var command = GetRecalculateLicenseDemandCountQuery(licenseModelId, countExpression, demandObjIdsToReset.ToArray(), processId, recalculateServerStatistics);

                    // Resets exactly the demands whose state record was stamped with this process
                    // id by the count query, linking the two commands.
                    command.Add(RecoveryObjectsManager.Instance.ResetDemands(processId, 
						string.Format("SourceProcess = '{0}'", processId), false, true));

                    DataLayerHelper.ExecuteCommand(command);

                    // Later chunks skip the statistics recalculation, which was already done for
                    // the first chunk.
                    recalculateServerStatistics = false;

                    if (demandObjIds.Length == 0)
                        break;
                }
            }
            catch (ExpressionParserException e)
            {
                ProcessSessionManager.UnregisterProcess(processId);

                LogHelper.LogError("Parser exception occurred during ResetDemandsWithInconsistentCountExpression.", e);
            }
            catch
            {
                // Any other failure unregisters the session and propagates to the caller.
                ProcessSessionManager.UnregisterProcess(processId);

                throw;
            }

            return processId;
        }

        /// <summary>
        /// Builds, but does not execute, a chain of three updates on demands. First it marks
        /// automatically counted demands whose Count differs from countExpression by setting Count
        /// to -1. Then it stamps processId as SourceProcess on the state of every demand with Count
        /// -1. Finally it writes countExpression into Count for those demands. For example, Count 3
        /// with an expression evaluating to 5 becomes -1, gets stamped, and ends as 5.
        /// countExpression is inserted into the query text as is.
        /// </summary>
        public CommandBase GetRecalculateLicenseDemandCountQuery(Guid licenseModelId, string countExpression, Guid[] demandObjIds, Guid processId, bool recalculateServerStatistics = true)
        {
            LogHelper.LogDebug($"Get recalculate license demand count query. (LM - '{licenseModelId}', CE - '{countExpression}', amount of LRQs - {demandObjIds.Length})");

            // Make sure the statistics are recalculated 
            // to prevent false positives when running this process
            if (recalculateServerStatistics)
                StoredProcedureDbHelper.RecalculateAllDemandsStatistics();

            // Select all LRQs with a count expression and mark them as invalid by setting 'Count' to -1
            var resetLicenseDemandStatistics = new UpdateQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                "[Count]",
                "'-1' as [Count]",
                "RecalculateCountAutomatically = 1 " +
				(licenseModelId != Guid.Empty? $"AND LicenseModel = '{licenseModelId}'" : string.Empty) +
				" AND [Count] <> " + countExpression + " " +
                (demandObjIds.Length > 0 ? "AND " + DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds) : string.Empty));

            // Selects purely on Count = -1, so it depends on the first update having just written
            // the marker.
            var setInvalidDemandStateSourceProcess = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassStateId,
                "SourceProcess",
                $"'{processId}' as SourceProcess",
                "T(LCMLicenseDemandClassBase).[Count] = -1");

            // Chained after the marking update so it runs after it in the same command.
            resetLicenseDemandStatistics.Add(setInvalidDemandStateSourceProcess);

            // Replaces the -1 marker with the evaluated count expression. It must run after
            // SourceProcess is stamped, since it removes the -1 that the stamping condition looks
            // for.
            var repairExpression = new UpdateQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                "[Count]",
                countExpression + " as [Count]",
                "[Count] = -1");

            resetLicenseDemandStatistics.Add(repairExpression);
            // The caller adds further commands and executes the whole chain.
            return resetLicenseDemandStatistics;
        }

        /// <summary>
        /// When automatic license model change is enabled, five targeted resets run in order,
        /// ending with restoring original license models on consolidated demands. When it is
        /// disabled, every demand whose model was changed is reset instead.
        /// </summary>
        public void ResetDemandsWhenChangeLicenseModelSettingsActivated()
        {
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                ResetDemandsLicenseWithModelChangeExistsFor();
                ResetDemandsLicenseWithModelChangeIsNoLongerValidFor();
                ResetDemandsLicenseWithModelChangeNoEligibleConsumer();
                ResetDemandsDirectLicenseExistsFor();
                ResetLicenseModelToOriginInCaseOfConsolidation();
            }
            else
            {
                ResetAllDemandsWithLicenseModelChanged();
            }
        }

        /// <summary>
        /// Restores LicenseModel from OriginalLicenseModel and clears OriginalLicenseModel for
        /// demands whose state reason is LicenseModelChangedOther or LicenseModelChanged. It runs
        /// as a single direct update with no process session and no activation.
        /// </summary>
        public void ResetLicenseModelToOriginInCaseOfConsolidation()
        {
            // in case of consolidation the rest of demands removed, but there are some left with original license model
            // we need to reset these demands
            UpdateQueryCommand updateCommand = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassBaseId,
                "LicenseModel, OriginalLicenseModel",
                "OriginalLicenseModel AS LicenseModel, NULL AS OriginalLicenseModel",
				string.Format(@"OriginalLicenseModel IS NOT NULL
							AND T(LCMLicenseDemandClassState).Reason IN (
								{0}, 
								{1}
							)", DemandStateReasons.LicenseModelChangedOther, 
								 DemandStateReasons.LicenseModelChanged));


            updateCommand.Execute();
        }

        /// <summary>
        /// Resets SecondCopy demands that no longer qualify. Each of the five conditions runs under
        /// its own process session, so a parser error in one is logged and the rest still run.
        /// Demand activation happens only after all conditions are done.
        /// </summary>
        public void ResetDemandsConsolidatedAsSecondCopy()
        {
            var processIds = new List<Guid>();
            var conditions = new List<string>();

            // Every condition starts from reason SecondCopy and appends its own clause.
            string baseCondition = string.Format(@"Reason = {0} ", DemandStateReasons.SecondCopy);
			// Reset Demands which require obligation but are not covered by underlaying license
			conditions.Add(baseCondition + string.Format(@"AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
								(
									d.BaseDemand.T(LCMLicenseDemandClassState)[State <= {0} OR State IN ({1}, {2}) OR Reason = {3}] 
									OR d.LicenseModel <> d.BaseDemand.LicenseModel
								) 
							))", 
				DemandStates.Ended, 
				DemandStateModifier.ApplicationUsageOpen, 
				DemandStateModifier.ApplicationUsageClosed, 
				DemandStateReasons.IsLicenseAssignment));
			// Reset ConsolidationType = None, SecondCopy Demand if SPSApplicationUsageClassSettings not Entitled
            conditions.Add(baseCondition +
                @"AND T(LCMLicenseDemandClassBase).Software.T(SPSApplicationUsageClassSettings).SecondCopyEntitled = 0
							AND	EXISTS(SUBQUERY(LCMLicenseDemandClassSource as S, S.ID, 
										S.[Expression-ObjectID] = base.[Expression-ObjectID] 
											AND (S.SourceRemoteUsage is not null OR S.SourceRemoteAccess is not null) 
							))");
			// Reset transitions causing consolidation which is not supported for consolidation type
			conditions.Add(baseCondition + string.Format(
			@"AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
							d.BaseDemand.LicenseModel.ConsolidationType = {0} AND
							(
								d.Software <> d.BaseDemand.Software
								OR d.Target <> d.BaseDemand.Target
							)
							))", (int)DemandConsolidationType.None));

			// Tree-structure rule: the software must equal the base demand's or be valid from it.
			// The target's SKU type is compared with the InUse constant and the base target's with
			// InUse and ControlledDisuse. Assigned users must match.
			conditions.Add(baseCondition + string.Format(@"
							AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
								d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
								d.BaseDemand.LicenseModel.ConsolidationType = {0} AND
								(
									NOT (d.Software = d.BaseDemand.Software OR d.Software.LicensesValidFrom.ID = d.BaseDemand.Software)
									OR d.Target.T(SPSAssetClassBase).SKU.Type <> {1}
									OR d.BaseDemand.Target.T(SPSAssetClassBase).SKU.Type NOT IN ({1}, {2})
									OR d.Target.T(SPSAssetClassBase).AssignedUser <> d.BaseDemand.Target.T(SPSAssetClassBase).AssignedUser
								)
							))", (int)DemandConsolidationType.ConsolidatedPerTreeStructure, 
								 AssetManagement.AssetClasses.AssetState.Status.InUse, 
								 AssetManagement.AssetClasses.AssetState.Status.ControlledDisuse));
							
			// Consolidated rule: a differing software, or for user or computer targets a mismatch
			// between the user of this target and the user of the base demand's target, resets the
			// second copy.
			conditions.Add(baseCondition + string.Format(@"
							AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
								d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
								d.BaseDemand.LicenseModel.ConsolidationType = {0} AND
								(
									d.Software <> d.BaseDemand.Software
									OR (
										d.Target.UsedInTypeSPSUserType IS NOT NULL
										AND (d.Target.T(SPSAssetClassBase).AssignedUser <> d.BaseDemand.Target.T(SPSUserClassBase).ID 
										OR d.Target.T(SPSUserClassBase).ID <> d.BaseDemand.Target.T(SPSUserClassBase).ID) 
									)
									OR (
										d.Target.UsedInTypeSPSComputerType IS NOT NULL
										AND (d.Target.T(SPSAssetClassBase).AssignedUser <> d.BaseDemand.Target.T(SPSAssetClassBase).AssignedUser 
										OR d.Target.T(SPSUserClassBase).ID <> d.BaseDemand.Target.T(SPSAssetClassBase).AssignedUser)
									)
								)
							))", (int)DemandConsolidationType.Consolidated));

            foreach (var condition in conditions)
            {
                // A separate session per condition keeps each reset's created objects under their
                // own id.
                var processId = ProcessSessionManager.RegisterProcess();

                try
                {
                    DataLayerHelper.ExecuteCommand(LicenseDemandManager.Instance.ResetConsolidatedDemands(processId, new Guid[0], condition));
                    // Only successful resets are queued for activation; failed sessions were
                    // unregistered.
                    processIds.Add(processId);
                }
                catch (ExpressionParserException e)
                {
                    // A parser error in one condition is logged and the loop continues with the
                    // next condition.
                    ProcessSessionManager.UnregisterProcess(processId);
                    LogHelper.LogError("Parser exception occurred during ResetDemandsConsolidatedAsSecondCopy.", e);
                }
                catch
                {
                    ProcessSessionManager.UnregisterProcess(processId);
                    throw;
                }
            }

            // Activate newly created LicenseDemands
            foreach (var processId in processIds)
            {
                // Only demand activation is requested here, unlike the license-and-demand
                // activation used by the other resets.
                ProcessManager.ActivateObjectWithinProcess(
                    new DemandActivationDescriptor(processId));
            }
        }

        /// <summary>
        /// For each consolidation type, resets non-obsolete automatic demands where another active
        /// demand for the same license model exists that could consolidate them as a second copy.
        /// Types without a case use a never-true condition.
        /// </summary>
        public void ResetDemandsThatCanBeConsolidatedAsSecondCopy()
        {
            var processIds = new List<Guid>();
            // Excludes obsolete and earlier states, both application usage modifiers, and the
            // reasons Manual, IsLicenseAssignment and Excluded.
            string baseCondition = string.Format(
				@"State > {0} AND State NOT IN ({1}, {2}) AND Reason NOT IN ({3}, {4}, {5}) ",
                DemandStates.Obsolete,
                DemandStateModifier.ApplicationUsageClosed,
                DemandStateModifier.ApplicationUsageOpen,
                DemandStateReasons.Manual,
                DemandStateReasons.IsLicenseAssignment,
                DemandStateReasons.Excluded);

			// Refers to alias d, so it is only valid inside the d subqueries below. It excludes
			// demands that have a remote usage or remote access source while their software is not
			// SecondCopyEntitled.
			string checkDemandHaveNoLaterSecondCopyDemand = 
				@"AND (NOT exists( 
							  subquery(LCMLicenseDemandClassSource as S, S.ID, 
							S.[Expression-ObjectID] = d.[Expression-ObjectID] 
							  AND (S.SourceRemoteUsage is not null OR S.SourceRemoteAccess is not null) 
							   AND d.Software.T(SPSApplicationUsageClassSettings).SecondCopyEntitled = 0 
					   )))";
			
            // Iterates every defined enum value, so a value without a case still registers a
            // session, runs the never-matching reset and is queued for activation.
            foreach (DemandConsolidationType consolidationType in Enum.GetValues(typeof(DemandConsolidationType)))
            {
                var processId = ProcessSessionManager.RegisterProcess();
                try
                {
                    string condition;
                    switch (consolidationType)
                    {
						case DemandConsolidationType.None:
                            // None: another demand with the same software, license model and
                            // target, above Ended, not ApplicationUsageOpen, and not a license
                            // assignment, second copy or protective license.
                            condition = string.Format(@"
								AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
									d.[Expression-ObjectID] = base.[Expression-ObjectID]
									AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as bd, bd.id,
											bd.[Expression-ObjectID] <> d.[Expression-ObjectID]
											AND bd.Software = d.Software 
											AND bd.LicenseModel = d.LicenseModel
											AND bd.T(LCMLicenseDemandClassState)[State > {0} AND State <> {1} AND Reason NOT IN ({2}, {3}, {4})] 
											AND bd.Target = d.Target
										))
								  {5}
								))",
                          DemandStates.Ended,
                          DemandStateModifier.ApplicationUsageOpen,
                          DemandStateReasons.IsLicenseAssignment,
                          DemandStateReasons.SecondCopy,
                          DemandStateReasons.ProtectiveLicense,
						  checkDemandHaveNoLaterSecondCopyDemand);
                            break;
						case DemandConsolidationType.ConsolidatedPerTreeStructure:
                            // ConsolidatedPerTreeStructure: this target's SKU type is compared
                            // with the InUse constant and the other demand's with
                            // ControlledDisuse. Both need the same assigned user and a same or
                            // downgrade-valid software. The other demand must not already be the
                            // base of a SecondCopy or ProtectiveLicense demand; the format indexes
                            // {4} and {5} are reused for that check.
                            condition = string.Format(@"
						AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID]
							AND d.Target.T(SPSAssetClassBase).SKU.Type = {6}
							AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as bd, bd.id,
									bd.[Expression-ObjectID] <> d.[Expression-ObjectID]
									AND bd.LicenseModel.ConsolidationType = {0}
									AND bd.LicenseModel = d.LicenseModel
									AND (bd.Software = d.Software OR bd.Software.LicensesValidFor.Id = d.Software)
									AND bd.T(LCMLicenseDemandClassState)[State > {1} AND State <> {2} AND Reason NOT IN ({3}, {4}, {5})] 
									AND bd.Target.T(SPSAssetClassBase).SKU.Type = {7} 
									AND bd.Target.T(SPSAssetClassBase).AssignedUser = d.Target.T(SPSAssetClassBase).AssignedUser
									AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as cd, cd.id,
											cd.BaseDemand = bd.[ID]
											AND cd.T(LCMLicenseDemandClassState).Reason in ({4}, {5})
										))
								))
						   {8}
						))",
						(int)consolidationType,
                        DemandStates.Ended,
                        DemandStateModifier.ApplicationUsageOpen,
                        DemandStateReasons.IsLicenseAssignment,
                        DemandStateReasons.SecondCopy,
                        DemandStateReasons.ProtectiveLicense,
						AssetManagement.AssetClasses.AssetState.Status.InUse,
						AssetManagement.AssetClasses.AssetState.Status.ControlledDisuse,
						checkDemandHaveNoLaterSecondCopyDemand);
                            break;
						case DemandConsolidationType.Consolidated:
                            // Consolidated: the other demand's target must belong to the same
                            // user, whether this target is the user itself or a computer assigned
                            // to that user.
                            condition = string.Format(@"					
						AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID]
							AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as bd, bd.id,
									bd.[Expression-ObjectID] <> d.[Expression-ObjectID]
									AND bd.LicenseModel.ConsolidationType = {0}
									AND bd.Software = d.Software 
									AND bd.LicenseModel = d.LicenseModel
									AND bd.T(LCMLicenseDemandClassState)[State > {1} AND State <> {2} AND Reason NOT IN ({3}, {4}, {5})] 
									AND	
									(		
										(
											d.Target.UsedInTypeSPSUserType IS NOT NULL
											AND (bd.Target.T(SPSAssetClassBase).AssignedUser = d.Target.T(SPSUserClassBase).ID 
												OR bd.Target.T(SPSUserClassBase).ID = d.Target.T(SPSUserClassBase).ID )
										)
										OR 
										(
											d.Target.UsedInTypeSPSComputerType IS NOT NULL
											AND (bd.Target.T(SPSAssetClassBase).AssignedUser = d.Target.T(SPSAssetClassBase).AssignedUser 
												OR bd.Target.T(SPSUserClassBase).ID = d.Target.T(SPSAssetClassBase).AssignedUser)
										)
									)
							))	
							{6}						
						))", 
						(int)consolidationType, 
						DemandStates.Ended,  
						DemandStateModifier.ApplicationUsageOpen, 
						DemandStateReasons.IsLicenseAssignment, 
						DemandStateReasons.SecondCopy, 
						DemandStateReasons.ProtectiveLicense,
						checkDemandHaveNoLaterSecondCopyDemand);
                            break;
                        default:
                            // Matches no rows, so unsupported consolidation types reset nothing.
                            condition = @"AND 1 = 0";
                            break;
                    }

					// 1. resetting all SecondCopy demands which have no relevant underlaying license
					// 2. resetting all other demands  which fulfill requirement for ConsolidationType (e.g. UsedInUserType for CS/Person types)
					//    but has or is a SecondCopy demand 
                    DataLayerHelper.ExecuteCommand(RecoveryObjectsManager.Instance.ResetDemands(processId, baseCondition + condition, false, false));
                    // Added only after the command succeeded, so activation never targets an
                    // unregistered session.
                    processIds.Add(processId);
                }
                catch (ExpressionParserException e)
                {
                    ProcessSessionManager.UnregisterProcess(processId);
                    LogHelper.LogError(string.Format("Parser exception occurred during ResetDemandsThatCanBeConsolidatedAsSecondCopy for '{0}' consolidation type.", consolidationType), e);
                }
                catch
                {
                    ProcessSessionManager.UnregisterProcess(processId);
                    throw;
                }
            }

            // Activate newly created LicenseDemands
            foreach (var processId in processIds)
            {
                ProcessManager.ActivateObjectWithinProcess(
                    new LicenseActivationDescriptor(processId),
                    new DemandActivationDescriptor(processId));
            }
        }

        /// <summary>
        /// Chains one reset command per condition onto the first one and executes the chain once
        /// under a single process id. The original license model is not reset by these commands;
        /// the callers here always pass three conditions.
        /// </summary>
        private void ResetDemands(Guid processId, params string[] conditions)
        {
            CommandBase resetLicenses = null;

            foreach (string condition in conditions)
            {
                if (resetLicenses == null)
                {
                    resetLicenses = RecoveryObjectsManager.Instance.ResetDemands(processId, condition, false, false);
                }
                else
                {
                    resetLicenses.Add(RecoveryObjectsManager.Instance.ResetDemands(processId, condition, false, false));   
                }
            }

            DataLayerHelper.ExecuteCommand(resetLicenses);
        }

        /// <summary>
        /// Resets demands with no prior model change and automatic counting when a license under a
        /// different model would cover them. That license must have free or infinite capacity,
        /// allow downgrades, be valid for the demand's software, use one of the software's relevant
        /// models, and be unrestricted or restricted to this target. Passing false keeps
        /// OriginalLicenseModel.
        /// </summary>
        private void ResetDemandsLicenseWithModelChangeExistsFor()
        {
            var condition = string.Format(@"State = {0} AND
											EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
											d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
											d.OriginalLicenseModel IS NULL AND 
											d.RecalculateCountAutomatically = 1 AND
											EXISTS(Subquery(SPSAssetClassLicense as l, l.ID, 
												l.T(SPSAssetClassLicenseState)[FreeCount > 0 OR CountInfinite=1] AND
												l.LicenseModel <> d.LicenseModel AND
												l.Software.LicenseModel = l.LicenseModel AND
												l.AllowDowngrades = 1 AND 
												l.Software.LicensesValidFor.ID = d.Software AND
											 EXISTS(Subquery(SPSSoftwareClassRelevantLicenseModels as rlm, rlm.ID, 
													rlm.T(SPSSoftwareClassBase).ID = d.Software AND 
													rlm.LicenseModel = l.LicenseModel 
											)) AND
											(
												NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
													r1.RestrictedOnDevices = l.ID)) OR
												EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r2, r2.id,
													r2.RestrictedOnDevices = l.ID AND r2.Licenses = d.Target)) 
											)
											))
									))", DemandStateReasons.None);
            ResetDemandsAndActivateObjects(condition, false);
        }

        /// <summary>
        /// Undoes model changes that no longer hold. The first pass resets changed demands for
        /// which no Planning or Ordered downgrade license of the current model covers the target.
        /// </summary>
        private void ResetDemandsLicenseWithModelChangeIsNoLongerValidFor()
        {
            var condition = string.Format(@"EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
										d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
										d.OriginalLicenseModel IS NOT NULL
										AND	NOT EXISTS(Subquery(SPSAssetClassLicense as l, l.ID, 
												l.T(SPSAssetClassLicenseState).State IN ({0}, {1}) AND
												l.LicenseModel = d.LicenseModel AND
												l.Software.LicenseModel = l.LicenseModel AND
												l.AllowDowngrades = 1 AND 
												l.Software.LicensesValidFor.ID = d.Software AND
												(
													NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
														r1.RestrictedOnDevices = l.ID)) OR
													EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r2, r2.id,
														r2.RestrictedOnDevices = l.ID AND r2.Licenses = d.Target)) 
												)
										))
									))",
                AssetManagement.AssetClasses.LicenseState.Status.Planning,
                AssetManagement.AssetClasses.LicenseState.Status.Ordered);
            // true restores OriginalLicenseModel during the reset, unlike
            // ResetDemandsLicenseWithModelChangeExistsFor.
            ResetDemandsAndActivateObjects(condition, true);

            // reset demands linked to License which was removed from list of devices
            condition = string.Format(@"State IN ({0}) AND
								EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
										d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
										d.OriginalLicenseModel IS NOT NULL
										AND	NOT EXISTS(Subquery(LCMLicenseDemandClassBase as etd, etd.Id, 
											etd.T(LCMLicenseDemandClassSource).SourceDemand = d.Id AND 
											etd.T(LCMLicenseDemandClassState).State = {1} AND
											EXISTS(Subquery(SPSAssetClassLicense as l, l.ID, 
													l.T(SPSAssetClassLicenseState).State IN ({2}, {3}) AND
													l.LicenseModel = d.LicenseModel AND
													l.Software.LicenseModel = l.LicenseModel AND
													l.AllowDowngrades = 1 AND 
													l.Software.LicensesValidFor.ID = d.Software AND
													l.ID = etd.T(LCMLicenseDemandClassLicenseAssignment).AssignedLicense AND
													NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id, r1.RestrictedOnDevices = l.ID))
											))
										))
									))",
                DemandStates.ToBeAssignedToNextConsumer,
                DemandStates.Consumed,
                AssetManagement.AssetClasses.LicenseState.Status.Planning,
                AssetManagement.AssetClasses.LicenseState.Status.Ordered);
            // Second pass: ToBeAssignedToNextConsumer demands with a changed model that have no
            // consumed assignment left on an unrestricted Planning or Ordered license of the
            // current model.
            ResetDemandsAndActivateObjects(condition, true);
        }

        /// <summary>
        /// Resets changed-model demands whose new consolidation type differs from the original one
        /// while the target is a computer with no assigned user.
        /// </summary>
        private void ResetDemandsLicenseWithModelChangeNoEligibleConsumer()
        {
            var condition = @"EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
										d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
										d.OriginalLicenseModel IS NOT NULL AND 
										d.LicenseModel.ConsolidationType <> d.OriginalLicenseModel.ConsolidationType AND
										EXISTS(SUBQUERY(LCMDemandEntityClassBase as e, e.ID, 
											e.ID=d.Target AND 
											e.T(SPSComputerClassBase).ID IS NOT NULL AND 
											e.T(SPSAssetClassBase).AssignedUser IS NULL
										))						
							))";

            ResetDemandsAndActivateObjects(condition, true);
        }

        /// <summary>
        /// Resets Consumed or ToBeAssignedToNextConsumer demands with a changed model once a
        /// license of their original model has capacity again. The license may match the software
        /// directly, or via global software within the license provider's OU.
        /// </summary>
        private void ResetDemandsDirectLicenseExistsFor()
        {
            var condition = string.Format(@"State IN ({0}, {1}) AND
								EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
										d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
										d.OriginalLicenseModel IS NOT NULL AND
										EXISTS(Subquery(SPSAssetClassLicense as l, l.ID, 
											l.T(SPSAssetClassLicenseState)[State IN ({2}, {3}) AND (FreeCount > 0 OR CountInfinite=1)] AND
											l.LicenseModel = d.OriginalLicenseModel AND
											(l.Software = d.Software OR (ISNULL(l.Software.GlobalSoftware, l.Software) = d.Software.GlobalSoftware AND l.Software.T(SpsCommonClassBase).OU = d.Software.LicenseProvider)) AND
											(l.T(SPSAssetClassLicenseState).FreeCount > 0 OR (l.T(SPSAssetClassLicenseState).CountInfinite = 1 AND NOT EXISTS(Subquery(SPSAssetClassLicenseBaseLicense as assoc, assoc.ID, assoc.BaseLicense = base.ID AND assoc.BaseLicenseAvailable = 0))) ) AND 
											EXISTS(Subquery(SPSSoftwareClassRelevantLicenseModels as rlm, rlm.ID, rlm.T(SPSSoftwareClassBase).ID = d.Software AND rlm.LicenseModel = l.LicenseModel )) AND
											(
												NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,r1.RestrictedOnDevices = l.ID)) OR
												EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r2, r2.id, r2.RestrictedOnDevices = l.ID AND r2.Licenses = d.Target)) 
											)
										))
									))",
                DemandStates.Consumed,
                DemandStates.ToBeAssignedToNextConsumer,
                AssetManagement.AssetClasses.LicenseState.Status.Planning,
                AssetManagement.AssetClasses.LicenseState.Status.Ordered);
            ResetDemandsAndActivateObjects(condition, true);
        }

        /// <summary>
        /// Used when automatic model change is disabled: every demand carrying an
        /// OriginalLicenseModel is reset and its original model restored.
        /// </summary>
        private void ResetAllDemandsWithLicenseModelChanged()
        {
            var condition = @"EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
											d.[Expression-ObjectID] = base.[Expression-ObjectID] AND
											d.OriginalLicenseModel IS NOT NULL
									))";
            ResetDemandsAndActivateObjects(condition, true);
        }

        /// <summary>
        /// Registers a session, runs one reset with the given condition and flag, and then
        /// activates the created licenses and demands. On failure the session is unregistered and
        /// the exception rethrown before activation.
        /// </summary>
        private void ResetDemandsAndActivateObjects(string condition, bool resetOriginalLicenseModel)
        {
            var processId = ProcessSessionManager.RegisterProcess();

            try
            {
                var command = RecoveryObjectsManager.Instance.ResetDemands(processId, condition, resetOriginalLicenseModel, false);
                DataLayerHelper.ExecuteCommand(command);
            }
            catch
            {
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            ProcessManager.ActivateObjectWithinProcess(
                new LicenseActivationDescriptor(processId), new DemandActivationDescriptor(processId));
        }

        /// <summary>
        /// Holder for the single instance; its static readonly field is initialized once by the
        /// runtime.
        /// </summary>
        private class SingletonProvider
        {
            internal static readonly LicenseModelRecovery _instance = new LicenseModelRecovery();
        }
    }
}
