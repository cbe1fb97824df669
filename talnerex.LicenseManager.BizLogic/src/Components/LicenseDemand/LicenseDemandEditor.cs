/*
 * Updates one existing license demand and then re-activates its license requirement, and sets a
 * license model on many demands at once through SetLicenseModelAction. UpdateDemand first
 * recalculates the count when automatic recalculation is on, then SetDemandProperties writes the
 * fields. It writes either the full manual field set or, for other sources, a rule-driven model
 * change or a new source entry. For Manual and Anonymous sources the state is reset to
 * New/RecalculatePending before saving, and all assignments are removed after saving. A model
 * change made by a source rule is journaled with its old and new model.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.DemandActions;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Repository;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Journal;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
    internal class LicenseDemandEditor
    {
        /// <summary>
        /// The process context is opened on the source id when one is given; otherwise it is opened
        /// on the demand itself.
        /// </summary>
        internal static void UpdateDemand(Guid demandObjId, LicenseDemandInfo demandInfo)
        {
            Guid processContextId = demandInfo.SourceID == Guid.Empty ? demandObjId : demandInfo.SourceID;

            using (ProcessManager.Instance.CreateContext("Update demand", ProcessHelper.RegisterManualDemandProcess, processContextId))
            {
                var demandObj = ObjectRequest.GetSPSObject(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId);
                // This must run before SetDemandProperties, because that method writes
                // demandInfo.Count, which this call may overwrite.
                RecalculateCountIfNeeded(demandObjId, demandInfo);

                Guid oldModel;
                // oldModel stays Guid.Empty unless UpdateLicenseModelByRule replaced the stored
                // model, so the journal step below does nothing in every other case.
                SetDemandProperties(demandObj, demandInfo, demandInfo.RecalculateCountAutomatically, out oldModel);

                var isManualSource = demandInfo.Source == LicenseDemandSource.Manual || demandInfo.Source == LicenseDemandSource.Anonymous;
                if (isManualSource)
                {
                    ResetState(demandObj);
                }

                demandObj.Update();

                AddJournalEntryLicenseModelChangedByRule(demandObj.ID, oldModel, demandInfo.LicenseModel);

                // Assignments are dropped only after the update is saved.
                if (isManualSource)
                    UnAssignmentLicenseDemandManager.Instance.RemoveAllDemandAssignments(demandObjId);

                LogHelper.LogDebug(string.Format("Update Demand: ID = {0}, Software = {1}, TargetID = {2}, Source = {3}", demandObj.ID, demandInfo.Software, demandInfo.Target, demandInfo.Source));
            }

            // Activation runs after the process context has been disposed.
            BizLogicStateManager.Instance.ActivateLicenseRequirement(demandObjId, false);
        }

        /// <summary>
        /// Execute returns the process context object id, which is then used for both the license
        /// and the demand activation descriptors. Demands left without sources are removed before
        /// that activation.
        /// </summary>
        public static void SetLicenseModelManually(Guid[] demandObjIds, Guid licenseModelId)
        {
            LogHelper.WriteLog($"Setting LicenseModel for {demandObjIds.Length} license demands", LogType.DEBUG);

            var action = new SetLicenseModelAction(demandObjIds.ToList(), licenseModelId);

            var processContextObjId = action.Execute();
            RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();

            BizLogicProcessManager.Instance.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processContextObjId), new DemandActivationDescriptor(processContextObjId));
        }

        private static void SetDemandProperties(SPSObject demandObj, LicenseDemandInfo demandInfo, bool recalculateCountAutomatically, out Guid oldLicenseModel)
        {
            oldLicenseModel = Guid.Empty;

            var demandClass = demandObj["LCMLicenseDemandClassBase"];
            // A missing or unparsable stored count is read as 1.
            var currentCount = ConvertHelper.ParseInt(demandObj["LCMLicenseDemandClassBase"]["Count"], 1);
            var createDate = DateTime.Now.ToUniversalTime();
            if (demandInfo.CreateDate != DateTime.MinValue)
                createDate = demandInfo.CreateDate;

            // Without automatic recalculation, this step only ever raises the count: stored 5 with
            // incoming 8 gives 8, and incoming 3 keeps 5. Manual sources overwrite Count again
            // below, so the rule holds only for other sources.
            if (!recalculateCountAutomatically && demandInfo.Count > currentCount)
            {
                demandClass["Count"] = demandInfo.Count;
            }

            var demandSpsObjectHelper = new LicenseDemandSpsObjectHelper(demandObj);
            Guid sourceSoftware;
            if (demandInfo.IsManualSource)
            {
                demandSpsObjectHelper.SetTargetOrAnonymous(demandInfo.Target);

                var modelSetManually = false;
                demandSpsObjectHelper.SetLicenseModel(demandInfo.LicenseModel, out modelSetManually);
                demandSpsObjectHelper.SetNotes(demandInfo.Notes);
                demandSpsObjectHelper.SetOwnership(demandInfo.OU, demandInfo.CostCenter, demandInfo.Location);

                demandClass["Count"] = demandInfo.Count;
                demandClass["Software"] = demandInfo.Software;
                demandClass["Language"] = demandInfo.Language;
                demandClass["RecalculateCountAutomatically"] = recalculateCountAutomatically;
                demandClass["Manual"] = demandInfo.IsManualSource;
                demandClass["Qualification"] = (int)demandInfo.Qualification;

                // The flag is only set to true here and is never cleared.
                if (modelSetManually) demandClass["LicenseModelSetManually"] = true;
            }
            else
            {
                // For non-manual sources the stored software decides the branch, not
                // demandInfo.Software.
                sourceSoftware = ConvertHelper.ParseGuid(demandClass["Software"]);
                // A source-rule update whose rule lists the demand's own software as a source
                // changes only the license model. Any other case appends a source entry stamped
                // with createDate.
                if (demandInfo.Source == LicenseDemandSource.SourceRule &&
                    SourceRuleHasSameSourceAndTargetSoftware(demandInfo.SourceID, sourceSoftware))
                    UpdateLicenseModelByRule(demandClass, demandInfo, out oldLicenseModel);
                else
                    demandSpsObjectHelper.AddNewSource(demandInfo, createDate);
            }
        }

        private static void AddJournalEntryLicenseModelChangedByRule(Guid demandObjId, Guid oldModel, Guid newModel)
        {
            // No entry is written when no previous model was captured or when the model did not
            // change.
            if (oldModel == Guid.Empty || oldModel == newModel)
                return;

            var journalEntry = JournalHelper.CreateEntryLicenseModelChangedByRule(demandObjId, oldModel, newModel);
            JournalManager.AddJournalEntry(journalEntry);
        }

        private static void UpdateLicenseModelByRule(DataRow demandRow, LicenseDemandInfo demandInfo, out Guid oldLicenseModel)
        {
            oldLicenseModel = Guid.Empty;

            // Demands stored as Manual keep their model, and an empty incoming model changes
            // nothing. oldLicenseModel then stays Empty.
            if (ConvertHelper.ParseBool(demandRow["Manual"]) || demandInfo.LicenseModel == Guid.Empty)
                return;

            oldLicenseModel = ConvertHelper.ParseGuid(demandRow["LicenseModel"].ToString());
            demandRow["LicenseModel"] = demandInfo.LicenseModel;
        }

        private static bool SourceRuleHasSameSourceAndTargetSoftware(Guid ruleId, Guid demandSoftware)
        {
            var sourceSoftwareList = LicenseDemandRuleRepository.GetSourceSoftwareList(ruleId);
            return sourceSoftwareList.Contains(demandSoftware);
        }

        private static void ResetState(SPSObject demandObj)
        {
            var demandState = demandObj["LCMLicenseDemandClassState"];
            demandState["State"] = (int)LicenseDemandState.New;
            demandState["Reason"] = (int)LicenseDemandStateReason.RecalculatePending;
        }

        private static void RecalculateCountIfNeeded(Guid demandObjId, LicenseDemandInfo demandInfo)
        {
            // Runs only when both the flag is set and an expression exists. It overwrites Count on
            // the caller's demandInfo object.
            if (demandInfo.RecalculateCountAutomatically && !string.IsNullOrEmpty(demandInfo.CountExpression))
            {
                demandInfo.Count = LicenseDemandManager.Instance.GetDemandCountByExpression(demandObjId, demandInfo.CountExpression, true);
            }
        }
    }
}
