/*
 * Decides whether a demand may be switched to a license's license model, and performs that switch.
 * AssignmentHelper runs the possibility, validity and consolidation checks before a switch and
 * calls ChangeLicenseModel to carry it out. Each check loads its own copy of the demand through
 * the validation or consolidator component. It puts the new model's values on that copy and asks
 * whether validation passes or a consolidation would be triggered.
 */
using System;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Validation;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.LicenseManager.BizLogic.Components.License;
using Valnonex.BizLogic.Common.Journal;

namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
    internal class AssignmentModelChangeHelper
    {
        /// <summary>
        /// The repository update comes first. The log line and journal entry read
        /// demand.LicenseModel while it still holds the old model, so the two in-memory assignments
        /// must stay last; OriginalLicenseModel keeps the old value.
        /// </summary>
        public static void ChangeLicenseModel(LicenseDemandAssignmentInfo demand, Guid newLicenseModelId)
        {
            LicenseDemandRepository.ChangeLicenseModel(demand.ObjectId, newLicenseModelId, true);
            LogHelper.LogDebug(string.Format("License Model is automatically changed during  License Demand Assignment: DemandID = {0}, new License Model = {1}, original License Model = {2}", demand.ObjectId, newLicenseModelId, demand.LicenseModel));
            var entry = JournalHelper.CreateEntryDemandLicenseModelChangedAutomatically(demand.ObjectId, demand.LicenseModel, newLicenseModelId);
            JournalManager.AddJournalEntry(entry);
            demand.OriginalLicenseModel = demand.LicenseModel;
            demand.LicenseModel = newLicenseModelId;
        }

        /// <summary>
        /// A switch is refused once the demand already has any assignment, and a consolidating
        /// demand cannot move to a license that does not consolidate.
        /// </summary>
        public static bool IsLicenseModelChangePossible(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license)
        {
            if (demand.AssignedCount > 0)
            {
                return false;
            }

            if (demand.ConsolidationType != DemandConsolidationType.NoConsolidation && license.ConsolidationType == DemandConsolidationType.NoConsolidation)
            {
                return false;
            }

            return true;
        }

        public static bool IsConsumerConsolidationNeededIfLicenseModelChanged(Guid demandObjId, LicenseModel newLicenseModel)
        {
            return IsConsumerConsolidationNeeded(demandObjId, newLicenseModel.ConsolidationType);
        }

        public static bool IsForbiddenConsolidationNeededIfLicenseModelChanged(Guid demandObjId, LicenseModel newLicenseModel)
        {
            // The second-copy check is skipped when the irrelevant-type check already reports a
            // consolidation.
            return IsIrrelevantTypeConsolidationNeeded(demandObjId, newLicenseModel.InstallationBased) ||
                   IsSecondCopyConsolidationNeeded(demandObjId, newLicenseModel);
        }

        /// <summary>
        /// The demand is given the new model's id, consolidation type and recomputed count, and
        /// only a Valid result allows the switch.
        /// </summary>
        public static bool IsDemandValidAfterModelChange(Guid demandObjectId, LicenseModel newLicenseModel)
        {
            var demand = DemandValidationManager.GetDemand(demandObjectId);
            demand.LicenseModel = newLicenseModel.Id;
            demand.ConsolidationType = newLicenseModel.ConsolidationType;
            demand.Count = LicenseDemandManager.Instance.GetDemandCountByExpression(demandObjectId, newLicenseModel.CountExpression, true);

            var validationResult = DemandValidationManager.ValidateDemand(demand);

            return validationResult == ValidateDemandResult.Valid;
        }

        private static bool IsConsumerConsolidationNeeded(Guid demandObjId, DemandConsolidationType consolidationType)
        {
            var demand = ConsumerConsolidator.GetDemandInfo(demandObjId);
            // A demand the consolidator cannot load is treated as needing no consolidation; the
            // other two checks do the same.
            if (demand == null)
            {
                return false;
            }
            demand.ConsolidationType = consolidationType;
            return ConsumerConsolidator.NeedConsolidation(demand);
        }

        private static bool IsIrrelevantTypeConsolidationNeeded(Guid demandObjId, bool installationBased)
        {
            var demand = IrrelevantConsolidator.GetDemand(demandObjId);
            if (demand == null)
            {
                return false;
            }
            demand.InstallationBased = installationBased;
            return IrrelevantConsolidator.NeedConsolidation(demand);
        }

        private static bool IsSecondCopyConsolidationNeeded(Guid demandObjId, LicenseModel licenseModel)
        {
            var demand = SecondCopyConsolidator.GetDemandInfo(demandObjId);
            if (demand == null)
            {
                return false;
            }
            demand.ConsolidationType = licenseModel.ConsolidationType;
            demand.LicenseModel = licenseModel.Id;

            // The out license id is not used; only the yes-or-no answer matters here.
            Guid newLicenseId;
            return SecondCopyConsolidator.NeedConsolidation(demand, out newLicenseId);
        }
    }
}
