/*
 * Controls when the compliance reconciliation workflow runs and which license demands it picks up.
 * Demands are flagged through a ProcessingStatus column: static helpers mark them as needing
 * reconciliation. RunWorkflow checks the global setting, a lock and the shared processing state,
 * then moves flagged demands (or all of them for a full-scope run) to InProgress and starts the
 * named workflow. A static Locked flag is shared by every instance while GlobalLockOwner is per
 * instance, so TryLock and ReleaseLock decide which instance may bypass the lock checks and which
 * marking path is used.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing.State;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Services.Workflow;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
    [ExcludeFromCodeCoverage]
    public class ReconciliationWorkflowManager
    {
        private readonly ReconciliationParam _reconciliationParams;
        /// <summary>
        /// Excludes demands in state 105 and revoked demands; it is reused as the base of most
        /// status filters.
        /// </summary>
        private static readonly string DemandStateInitialFilter = @"State <> 105 AND Reason <> " + eLCMLicenseDemandClassReasons.Revoked + @" ";
        public const string ReconciliationWorkflowName = "LicenseManagement.ProcessDemands";

        /// <summary>
        /// Static, so the lock is shared by all instances in the process; only the instance that
        /// set it has GlobalLockOwner.
        /// </summary>
        private static bool Locked { get; set; }

        #region Constructor
        public ReconciliationWorkflowManager(ReconciliationParam reconciliationParams)
        {
            _reconciliationParams = reconciliationParams;
        }
        #endregion

        #region Properties
        public bool GlobalLockOwner { get; set; }
        public bool UseComplianceReconciliationWorkflow
        {
            get { return GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.UseComplianceReconciliationWorkflow; }
        }
        #endregion

        #region Public methods
        public void RunWorkflow()
        {
            if (!UseComplianceReconciliationWorkflow)
            {
                LogHelper.LogDebug("Using reconciliation workflow is not activated in LCM Global settings.");
                return;
            }

            if (!AllowToStartWorkflow())
                return;

            var demandsForProcessingExist = false;
            // A full-scope run always proceeds; otherwise it proceeds only when some demand needs
            // reconciliation.
            var demandObjectsExist = _reconciliationParams.FullScope ? true : ReconciliationWorkflowDemandHelper.DemandsNeedReconciliationExist();
            demandsForProcessingExist = !_reconciliationParams.FullScope && demandObjectsExist;

            if (demandObjectsExist)
            {
                LogHelper.LogInfo($"Reconciliation workflow: start marking demands. FullScope = {_reconciliationParams.FullScope}, Demands for processing exist = {demandsForProcessingExist}");
                // Demands are marked before the workflow starts, so the workflow finds them
                // already InProgress.
                MarkDemandsInProgress();

                LogHelper.LogInfo("Start reconciliation workflow.");
                StartProcessingWorkflow();
            }
            else
            {
                LogHelper.LogDebug("Run reconciliation workflow was skipped. Neither demands for reconciliation exist, nor full scope requested.");
            }
        }

        public void SetUnknownProcessingStateForAllProcessed()
        {
            ReconciliationWorkflowDemandHelper.SetUnknownProcessingStateForAllProcessed();
        }

        /// <summary>
        /// Returns false while any instance holds the lock; the winner becomes owner and later
        /// passes the lock check in AllowToStartWorkflow.
        /// </summary>
        public bool TryLock()
        {
            if (Locked)
                return false;

            Locked = true;
            GlobalLockOwner = true;

            return true;
        }

        public void ReleaseLock()
        {
            // Releasing is a no-op when unlocked and is refused with a warning for a non-owner, so
            // only the instance that took the lock can clear it.
            if (!Locked) return;
            if (!GlobalLockOwner)
            {
                LogHelper.LogWarning("Could not release reconciliation workflow lock. This instance is not global lock owner.");
                return;
            }

            Locked = false;
            GlobalLockOwner = false;
        }

        public static void MarkDemandsAsReconciliationRequired(Guid processId)
        {
            // Guid.Empty as the object id means no single demand, so the filter falls back to
            // SourceProcess plus the initial state filter.
            MarkDemandsForProcessing(processId, Guid.Empty);
        }

        public static void MarkSingleDemandAsReconciliationRequired(Guid demandsObjectId)
        {
            // Guid.Empty as the process id, together with a real object id, restricts the update
            // to that one demand.
            MarkDemandsForProcessing(Guid.Empty, demandsObjectId);
        }

        public void MarkDemandsInProgress()
        {
            // The lock owner of a non-full-scope run takes the filtered path directly, bypassing
            // the Locked early return in MarkDemandsForProcessing; the other cases go through
            // MarkDemandsForProcessing with the full-scope flag.
            if (GlobalLockOwner && !_reconciliationParams.FullScope)
                MarkFilteredDemandsForProcessing(Guid.Empty, Guid.Empty, ReconsolidationStatus.InProgress);
            else
                MarkDemandsForProcessing(Guid.Empty, Guid.Empty, status: ReconsolidationStatus.InProgress, fullScope: _reconciliationParams.FullScope);
        }
        #endregion

        #region Private methods
        private bool AllowToStartWorkflow()
        {
            // A lock held by another instance blocks the start; the owner itself passes through to
            // the shared state checks.
            if (Locked && !GlobalLockOwner)
            {
                LogHelper.LogDebug("Run reconciliation workflow was skipped. WF execution locked by another process.");
                return false;
            }

            var state = ProcessingState.GetState();

            if (state.ReconciliationWfRunning)
            {
                LogHelper.LogDebug("Run reconciliation workflow was skipped. WF is already in progress.");
                return false;
            }
            
            if (state.ReconciliationWfPostProcessingRunning)
            {
                LogHelper.LogDebug("Run reconciliation workflow was skipped. WF post processing is in progress.");
                return false;
            }

            return true;
        }

        private void StartProcessingWorkflow()
        {
            // Old notifications are cleared before a new background process is started, and the
            // new process id is passed as the BackgroundProcessId argument.
            ReconciliationWorkflowNotificationHelper.DeletePreviousBackgroundProcessNotifications();
            var backgroundProcessId = ReconciliationWorkflowNotificationHelper.RunBackgroundProcessNotifications();

            StartProcessingWorkflowWithErrorHandling(backgroundProcessId);
        }

        private void StartProcessingWorkflow(Guid backgroundProcessId)
        {
            var workflowParams = new WorkflowArgument[]
            {
                new WorkflowArgument("BackgroundProcessId", backgroundProcessId),
                new WorkflowArgument("QueueName", "ComplianceReconciliation"),
                new WorkflowArgument("PackageName", "ProcessedDemands"),
                new WorkflowArgument("BatchProcessing", _reconciliationParams.FullScope), 
                new WorkflowArgument("ApplicationBasePath", Path.GetFullPath(Provider.Instance.ApplicationBasePath))
            }; 

            var runner = new WorkflowFactoryAsync(ReconciliationWorkflowName);
            // Errors thrown while starting are caught by StartProcessingWorkflowWithErrorHandling.
            runner.StartWorkflow(workflowParams, null);
        }

        private void StartProcessingWorkflowWithErrorHandling(Guid backgroundProcessId)
        {
            try
            {
                StartProcessingWorkflow(backgroundProcessId);
            }
            catch (Exception x)
            {
                LogHelper.LogError($"Cannot start reconciliation workflow for license requirements processing.Error: {x.Message}", x);
                // The background process notification is finished on failure so it is not left
                // open when no workflow runs; the exception is not rethrown.
                ReconciliationWorkflowNotificationHelper.FinishBackgroundProcessNotifications(backgroundProcessId);
            }
        }
        
        private static void MarkDemandsForProcessing(Guid processId, Guid demandsObjectId, ReconsolidationStatus status = ReconsolidationStatus.ReconsoldationRequired, bool fullScope = false)
        {
            // Full scope updates every demand passing the initial state filter, ignoring both ids
            // and the lock; otherwise nothing is marked while the lock is held.
            if (fullScope)
            {
                var updateQuery = ReconciliationWorkflowDemandHelper.GetProcessingStatusUpdateByIdQuery(status, DemandStateInitialFilter);
                DataLayerHelper.ExecuteCommand(updateQuery, IsolationLevel.ReadUncommitted);
            }
            else
            {
                if (Locked) return;
                MarkFilteredDemandsForProcessing(processId, demandsObjectId, status);
            }
        }

        private static void MarkFilteredDemandsForProcessing(Guid processId, Guid demandsObjectId, ReconsolidationStatus status)
        {
            var demandFilter = DemandStateInitialFilter;

            if (demandsObjectId != Guid.Empty)
            {
                demandFilter = $"[Expression-ObjectID] = '{demandsObjectId}'";
            }
            else if (processId != Guid.Empty)
            {
                demandFilter = $"SourceProcess='{processId}' AND {DemandStateInitialFilter}";
            }

            // For InProgress the filter chosen above is replaced, so every demand currently at
            // ReconsoldationRequired moves to InProgress, whatever ids were passed.
            if (status == ReconsolidationStatus.InProgress)
            {
                demandFilter = $"ProcessingStatus = {((int)ReconsolidationStatus.ReconsoldationRequired)}";
            }

            var updateQuery = ReconciliationWorkflowDemandHelper.GetProcessingStatusUpdateByIdQuery(status, demandFilter);
            if (status == ReconsolidationStatus.InProgress)
            {
                // Moving to InProgress also pulls in related demands, appended to the same command
                // so they run together.
                updateQuery.Add(GetMarkRelatedDemandsForProcessingQuery(ReconsolidationStatus.InProgress));
            }
            
            DataLayerHelper.ExecuteCommand(updateQuery, IsolationLevel.ReadUncommitted);
        }

        private static UpdateCommand GetMarkRelatedDemandsForProcessingQuery(ReconsolidationStatus status)
        {
            // Three updates pull in demands not yet at the status that relate to another demand
            // already at it: first, same software; second, software linked either way by the
            // licenses-valid-for relation; third, software linked either way as suite and included
            // product. Each also keeps the initial state filter. Example: if demand A for software
            // S is InProgress, demand B for S is set InProgress by the first update.
            var result = ReconciliationWorkflowDemandHelper.GetProcessingStatusUpdateQuery(status, $"{DemandStateInitialFilter} AND ProcessingStatus <> {(int)status} " +
                $"AND EXISTS(SUBQUERY(LCMLicenseDemandClassState as ds, ds.ID, " +
                    $"ds.ProcessingStatus = {(int)status} " +
                    "AND ds.[Expression-ObjectID] <> base.[Expression-ObjectID] " +
                    "AND ds.T(LCMLicenseDemandClassBase).Software = base.T(LCMLicenseDemandClassBase).Software " +
                "))");
            result.Add(ReconciliationWorkflowDemandHelper.GetProcessingStatusUpdateQuery(status, $"{DemandStateInitialFilter} AND ProcessingStatus <> {(int)status} " +
                    $"AND EXISTS(SUBQUERY(LCMLicenseDemandClassState as ds, ds.ID, " +
                        $"ds.ProcessingStatus = {(int)status} " +
                        "AND ds.[Expression-ObjectID] <> base.[Expression-ObjectID] " +
                        "AND ( " +
                            "EXISTS(Subquery([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] as sr1, sr1.ID, sr1.LicensesValidFrom = ds.T(LCMLicenseDemandClassBase).Software " +
                            "AND sr1.LicensesValidFor = base.T(LCMLicenseDemandClassBase).Software))" +
                            "OR EXISTS(Subquery([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] as sr1, sr1.ID, sr1.LicensesValidFor = ds.T(LCMLicenseDemandClassBase).Software " +
                            "AND sr1.LicensesValidFrom = base.T(LCMLicenseDemandClassBase).Software ))" +
                        " )))"));

            result.Add(ReconciliationWorkflowDemandHelper.GetProcessingStatusUpdateQuery(status, $"{DemandStateInitialFilter} AND ProcessingStatus <> {(int)status} " +
                $"AND EXISTS(SUBQUERY(LCMLicenseDemandClassState as ds, ds.ID, " +
                    $"ds.ProcessingStatus = {(int)status} " +
                    "AND ds.[Expression-ObjectID] <> base.[Expression-ObjectID] " +
                    "AND  ( " +
                        "EXISTS(Subquery([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2] as sr2, sr2.ID, sr2.SuiteSoftwares = ds.T(LCMLicenseDemandClassBase).Software " +
                        "AND sr2.IncludedIntoSuite = base.T(LCMLicenseDemandClassBase).Software))" +
                        "OR EXISTS(Subquery([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2] as sr2, sr2.ID, sr2.IncludedIntoSuite = ds.T(LCMLicenseDemandClassBase).Software " +
                        "AND sr2.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software ))" +
                    " )))"));

            return result;
        }
    }
    #endregion
}
