/*
 * Readies software products for the later matching steps. When the LIS co-authoring certificate is
 * valid, software templates are first repointed through SourceID. Then one combined command marks
 * software whose template is flagged Changed and clears that flag in the LIS table.
 */
using Valnonex.Resources;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to prepare software products for following matching steps
    /// </summary>
    internal class PrepareSoftwareProductsStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepPreparingSoftwareProducts"); }
        }

        public override void Execute()
        {
            bool coAuthActive = LisCatalog.Instance.IsLisCoAuthoringCertificateValid();

            if (coAuthActive)
            {
                // Update template reference by SourceID
                UpdateSoftwareTemplatesBySource();
            }  

            var cmd = ResetLisStateForUpdatedSoftwareCommand;
            // The flag reset is added after the LisState update because that update's filter reads
            // Template.Changed. Clearing the flag first would leave no software to mark.
            cmd.Add(ResetChangedFlagInLisTable);
            DataLayerHelper.ExecuteCommand(cmd);
        }

        private void UpdateSoftwareTemplatesBySource()
        {
            // Joins on l.SourceID = s.ID, so each SPSSoftwareClassBase row that is the source of a
            // LIS product gets that product's ID as its Template. Rows without such a product keep
            // their Template.
            const string cmdText = @"
                                UPDATE s 
                                SET Template = l.ID 
                                FROM SPSSoftwareClassBase s 
                                INNER JOIN LISSoftwareProductClassBase l ON l.SourceID = s.ID";

            DirectDbCommand command = new DirectDbCommand(cmdText);
            DataLayerHelper.ExecuteCommand(command);
        }

        /// <summary>
        /// Builds a new command on each access, so the Add call in Execute extends a fresh
        /// instance.
        /// </summary>
        private static UpdateQueryCommand ResetLisStateForUpdatedSoftwareCommand
        {
            get
            {
                return new UpdateQueryCommand(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
                    "LisState",
                    string.Format("{0} AS LisState", (short)LisState.Changed),
                    "Template.Changed = 1"
                );
            }
        }

        private UpdateQueryCommand ResetChangedFlagInLisTable
        {
            get
            {
                return new UpdateQueryCommand(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("LISSoftwareProductClassBase"),
                    "Changed",
                    "0 AS Changed",
                    "Changed = 1"
                );
            }
        }

        #endregion
    }
}
