/*
 * Detaches software applications from LIS match entries that became obsolete or now point to a
 * different template, and removes what depends on them. Execute tags the affected application
 * state rows with a fresh process id and chains six commands. The chain resets and tags the state,
 * clears the software references of tagged rows, and resets one reason value. It then clears
 * Changed on match entries, deletes the demand sources of tagged applications and deletes obsolete
 * match entries. The process id is unregistered whatever the outcome, and a demand recovery item
 * is queued only after the chain succeeds.
 */
using System;
using Valnonex.Resources;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to process all new match entries and reassign all existing software applications where necessary.
    /// </summary>
    internal class ProcessApplicationMatchEntriesStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepProcessingMatchEntries"); }
        }

        public override void Execute()
        {
            // The id is the only link between the later commands and the rows picked by the first
            // filter. The second command clears ClassifiedUsing, which that filter relies on.
            var processId = Guid.NewGuid();

            try
            {
                var updateFingerprintsStateCmd = GetResetFingerprintsStateCommand(processId);
                var updateFingerprintsSoftwareCmd = GetResetFingerprintsSoftwareCommand(processId);
                var updateNotAutoClassifiedFingerprintsReasonCmd = GetResetNotAutoClassifiedFingerprintsReasonCommand(processId);
                var updateMatchEntriesCmd = GetResetChangedForMatchEntriesCommand();
                
                var deleteInvalidDemandSourcesCmd = GetDeleteInvalidDemandSourcesCommand(processId);
                var deleteObsoleteMatchEntriesCmd = GetDeleteObsoleteMatchEntriesCommand();

                // The first command heads the chain. The match entry flags it reads are reset or
                // deleted only by commands added after it, and the demand source delete reads the
                // SourceProcess tag this command writes.
                var cmd = updateFingerprintsStateCmd;
                cmd.Add(updateFingerprintsSoftwareCmd);
                cmd.Add(updateNotAutoClassifiedFingerprintsReasonCmd);
                cmd.Add(updateMatchEntriesCmd);
                cmd.Add(deleteInvalidDemandSourcesCmd);
                cmd.Add(deleteObsoleteMatchEntriesCmd);
                
                cmd.Execute();
            }
            finally
            {
                ProcessSessionManager.UnregisterProcess(processId);
            }

            // Reached only when the chain completed, because an exception from it propagates once
            // the finally block has run.
            var workItem = new RecoveryObjectsManagerWorkItem(RecoveryTarget.Demands, RecoveryAction.Remove);
            BizLogicProcessManager.Instance.Queue.Add(workItem);
        }

        private static UpdateQueryCommand GetResetFingerprintsStateCommand(Guid processId)
        {
            // ISNULL maps a missing template on either side to Guid.Empty, so two NULLs compare
            // equal and do not trigger a reset, while a NULL against a set template does. Example:
            // with ReportAs.Template NULL, ClassifiedUsing.SoftwareTemplate NULL and Changed = 1,
            // the row is left alone unless the entry is Obsolete.
            var filter = string.Format(
                @"T(SPSApplicationClassBase).ClassifiedUsing.Obsolete = 1 
                        OR (
                            T(SPSApplicationClassBase).ClassifiedUsing.Changed = 1 
                            AND ISNULL(T(SPSApplicationClassBase).ReportAs.Template, '{0}') <> ISNULL(T(SPSApplicationClassBase).ClassifiedUsing.SoftwareTemplate, '{1}') 
                        )", Guid.Empty, Guid.Empty);

            // set state to parameter to detect invalid iteration and back to the reason to re-calculate the consequences (demands created, ...)
            return new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassStateId, 
                                          "State, Reason, SourceProcess",
                                          string.Format("{0} AS State, {1} AS Reason, '{2}' as SourceProcess", MatchState.OldStateValue, IgnoreReason.ApplicationIsNotMatched, processId),
                                          filter);
        }

        private static UpdateQueryCommand GetResetFingerprintsSoftwareCommand(Guid processId)
        {
            // Selects rows through the state tag set by the previous command, not through the
            // original filter.
            return new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassBaseId, 
                                          "ReportAs, ClassifiedUsing",
                                          "NULL AS ReportAs, NULL AS ClassifiedUsing",
                                          string.Format("T(SPSApplicationClassState).SourceProcess = '{0}'", processId));
        }

        private static UpdateQueryCommand GetResetNotAutoClassifiedFingerprintsReasonCommand(Guid processId)
        {
            // This query updates the reason to a non-changing constant (since the filter can no longer be based on the boundle id)
            // When modifying the reason IDs, check if the assigned ids within this query needs to be adjusted too
            var filter = string.Format(@"T(SPSApplicationClassBase).DetectionType.RelevantForLicensing = 1 
					 AND State = {0} AND Reason = {1}", MatchState.OldStateValue, IgnoreReason.CategoryNotCommercial);

            return new UpdateQueryCommand(
                DataSchemaHelper.SPSApplicationClassStateId,
                "Reason",
                string.Format("{0} AS Reason", IgnoreReason.ConsiderRelevant),
                filter);
        }

        private static UpdateQueryCommand GetResetChangedForMatchEntriesCommand()
        {
            // Because Changed is cleared here, the Changed test in the first filter picks up each
            // changed entry in only one run.
            return new UpdateQueryCommand(
                   DataSchemaHelper.LISApplicationMatchEntryClassBaseId,
                   "Changed",
                   "0 AS Changed",
                   "Changed = 1");
        }

        private static DeleteQueryCommand GetDeleteInvalidDemandSourcesCommand(Guid processId)
        {
            // Note: The target object of the data source must be an OU (e.g. a *DirectoryBaseObj), filter needs to be adapted when used for another data source type
            return new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId, 
                                          string.Format("SourceInventory.ReportedApplication.T(SPSApplicationClassState).SourceProcess = '{0}'", processId));
        }

        private static DeleteQueryCommand GetDeleteObsoleteMatchEntriesCommand()
        {
            return new DeleteQueryCommand(DataSchemaHelper.LISApplicationMatchEntryClassBaseId, "Obsolete = 1");
        }

        #endregion
    }
}
