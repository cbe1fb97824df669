/*
 * Applies refreshed software templates to the stored software objects as one step of the LIS
 * update. Execute runs a fixed chain of private methods inside one SPSTransactionScope. Most of
 * those methods just run a named SQL command from UpdateSoftwareFromTemplateQueries. A few read
 * back temp tables such as #LisUpdateSoftware and #DowngradeChangedSoftware to delete objects one
 * by one, reset demands in chunks or raise compliance rule events per object. Temp-table creation
 * comes first, and the order of the later calls matters because reads and commands depend on
 * tables that earlier steps have filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps.Queries;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    internal class ProcessUpdatedSoftwareTemplatesStep : BaseProcessStep
    {
        public override ResourceString StepProgressInfo => GetLocalized("StepProcessingSoftwareProducts");

        public override void Execute()
        {
            // Complete is reached only if every call before it returns without throwing; an
            // exception leaves the scope without calling it.
            using (var transaction = new SPSTransactionScope())
            {
                // Kept first: the steps after it read temp tables such as #LisUpdateSoftware,
                // which have to exist by then.
                CreateSoftwareTempTable();
                UpdateRelevantOrReportedObsoleteSoftware();
                DeleteNotRelevantOrReportedObsoleteSoftware();
                UpdateObsoleteSoftware();
                UpdateDowngrades();
                UpdateSuites();
                UpdateAttributes();
                CreateMultiFragments();
                UpdateSoftwareStates();

                transaction.Complete();
            }

            LogHelper.Log.Info("LIS Update: Software templates processed");

            // Runs after the transaction scope has been disposed, so it is outside that
            // transaction and is reached only if the scope block finished without an exception.
            talnerex.LicenseManager.BizLogic.Components.Software.ActualizeSuiteTable(null);

            LogHelper.Log.Info("LIS Update: Suits Actualized");
        }

        private void CreateSoftwareTempTable()
        {
            var fillSoftwareTempTableCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.CreateSoftwareTempTable);
            DataLayerHelper.ExecuteCommand(fillSoftwareTempTableCommand);
        }

        private void UpdateRelevantOrReportedObsoleteSoftware()
        {
            var updateObsoleteRelevantOrReportedSoftwareCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateObsoleteRelevantOrReportedSoftware);
            DataLayerHelper.ExecuteCommand(updateObsoleteRelevantOrReportedSoftwareCommand);
        }

        private void UpdateObsoleteSoftware()
        {
            var updateDiscontinuedSoftwareCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateDiscontinuedSoftware);
            DataLayerHelper.ExecuteCommand(updateDiscontinuedSoftwareCommand);
        }

        private void DeleteNotRelevantOrReportedObsoleteSoftware()
        {
            // Selects ObsoleteSoftwareObjectId, aliased as ObjectId, only from rows whose
            // IsRelevantOrReported is 0 and whose TemplateId is set; rows with a null TemplateId
            // are never deleted here.
            var obsoleteSoftware = DataLayerHelper.GetValuesCollection("#LisUpdateSoftware", "ObsoleteSoftwareObjectId AS ObjectId", "IsRelevantOrReported = 0 AND TemplateId IS NOT NULL");

            foreach (DataRow obsoleteSoftwareItem in obsoleteSoftware)
            {
                // A DBNull cell would give an empty string, which Guid.Parse rejects with a
                // FormatException, so the scope in Execute is never completed.
                Guid objectId = Guid.Parse(obsoleteSoftwareItem["ObjectId"].ToString());

                SPSObject softwareObject = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSSoftwareTypeId, objectId);

                // Each object is loaded and deleted one at a time through the object layer rather
                // than by a single bulk SQL delete.
                softwareObject.Delete();
            }
        }

        private void UpdateDowngrades()
        {
            var createDowngradeChangesTableCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.CreateDowngradeChangesTable);
            DataLayerHelper.ExecuteCommand(createDowngradeChangesTableCommand);

            // Both Fill commands run before DeleteOldDowngrades and InsertNewDowngrades, so they
            // see the downgrade rows as they were before the replacement.
            var fillDeletedDowngradesChangesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.FillDeletedDowngradesChanges);
            DataLayerHelper.ExecuteCommand(fillDeletedDowngradesChangesCommand);

            var fillAddedDowngradesChangesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.FillAddedDowngradesChanges);
            DataLayerHelper.ExecuteCommand(fillAddedDowngradesChangesCommand);

            var deleteOldDowngradesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.DeleteOldDowngrades);
            DataLayerHelper.ExecuteCommand(deleteOldDowngradesCommand);

            var insertNewDowngradesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.InsertNewDowngrades);
            DataLayerHelper.ExecuteCommand(insertNewDowngradesCommand);

            // Called last, once the downgrade change rows have been filled, because it reads
            // #DowngradeChangedSoftware.
            ActivateDemandsForChangedDowngradeSoftware();
        }

        private void ActivateDemandsForChangedDowngradeSoftware()
        {
            // distinct keeps each LicensesValidFrom value once, so a value shared by several
            // changed products is reset only once.
            var validFromValues = DataLayerHelper.GetValuesCollection("#DowngradeChangedSoftware", "distinct LicensesValidFrom");
            var licensesValidFrom = validFromValues.Cast<DataRow>().Select(x => Guid.Parse(x["LicensesValidFrom"].ToString())).ToList();

            // Values are handed over in chunks of at most 1000: 2500 values give calls with 1000,
            // 1000 and 500 entries, and an empty list makes no call at all.
            for (int i = 0; i < licensesValidFrom.Count; i += 1000)
            {
                var licensesValidFromChunk = licensesValidFrom.Skip(i).Take(1000).ToList();

                // Both reset calls receive the same chunk, in this order, before the next chunk is
                // taken.
                RecoveryObjectsManager.Instance.ResetInvalidConsolidatedByDowngradesDemands(licensesValidFromChunk);
                RecoveryObjectsManager.Instance.ResetDemandsThatCanBeConsolidatedByDowngrades(licensesValidFromChunk);
            }
        }

        private void UpdateSuites()
        {
            var createSuitesChangedSoftwareTableCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.CreateSuitesChangedSoftwareTable);
            DataLayerHelper.ExecuteCommand(createSuitesChangedSoftwareTableCommand);

            var fillDeletedSuitesChangesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.FillDeletedSuitesChanges);
            DataLayerHelper.ExecuteCommand(fillDeletedSuitesChangesCommand);

            var fillAddedSuitesChangesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.FillAddedSuitesChanges);
            DataLayerHelper.ExecuteCommand(fillAddedSuitesChangesCommand);

            var deleteOldSuitesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.DeleteOldSuites);
            DataLayerHelper.ExecuteCommand(deleteOldSuitesCommand);

            var insertNewSuitesCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.InsertNewSuites);
            DataLayerHelper.ExecuteCommand(insertNewSuitesCommand);
        }

        private void UpdateAttributes()
        {
            var updateSoftwareNameCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSoftwareName);
            DataLayerHelper.ExecuteCommand(updateSoftwareNameCommand);

            var updateSoftwareVersionCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSoftwareVersion);
            DataLayerHelper.ExecuteCommand(updateSoftwareVersionCommand);

            var updateProductFamilyCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSoftwareProductFamily);
            DataLayerHelper.ExecuteCommand(updateProductFamilyCommand);

            // The license-model change table is created before UpdateSoftwareLicenseModel runs,
            // and RaiseSoftwareComplianceRuleEvents later reads affected software back through
            // GetLicenseModelChangedUsedSoftware.
            var createLicenseModelChangedTableCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.CreateLicenseModelChangedTable);
            DataLayerHelper.ExecuteCommand(createLicenseModelChangedTableCommand);

            var updateLicenseModelCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSoftwareLicenseModel);
            DataLayerHelper.ExecuteCommand(updateLicenseModelCommand);

            var updateManufacturerCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSoftwareManufacturer);
            DataLayerHelper.ExecuteCommand(updateManufacturerCommand);

            // Runs after UpdateSoftwareManufacturer as a second pass over the same attribute.
            var updateMissingManufacturerCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateMissingSoftwareManufacturer);
            DataLayerHelper.ExecuteCommand(updateMissingManufacturerCommand);

            var updateProductGroupCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSoftwareProductGroup);
            DataLayerHelper.ExecuteCommand(updateProductGroupCommand);

            RaiseSoftwareComplianceRuleEvents();
        }

        private void RaiseSoftwareComplianceRuleEvents()
        {
            var updatedObjectIds = new List<Guid>();

            // All IDs are collected first and the reader is disposed before any event is raised,
            // so no event call runs while the reader is still open.
            using (var reader = DirectDbCommand.ExecuteReader(command => command.CommandText = UpdateSoftwareFromTemplateQueries.GetLicenseModelChangedUsedSoftware))
            {
                int softwareObjectId = reader.GetOrdinal("Expression-ObjectID");

                while (reader.Read())
                {
                    updatedObjectIds.Add(reader.GetGuid(softwareObjectId));
                }
            }

            updatedObjectIds.ForEach(softwareObjId =>
            {
                // The software type ID is looked up by name once for each object; when no software
                // qualifies, no event is raised.
                ComplienceRuleHelper.RaiseCREvent(
                    ComplienceRuleHelper.DefaultLicenseModelChanged,
                    SPSDataEngineSchemaReader.TypeGetIDFromName(DataSchemaHelper.SPSSoftwareTypeName),
                    softwareObjId);
            });
        }

        private void UpdateSoftwareStates()
        {
            // State updates are the last step in Execute, after attributes and executable rows
            // have been written.
            var deactivateSoftwareWithSoftwareDiscoveryDisabledCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateSyncDisabledSoftware);
            DataLayerHelper.ExecuteCommand(deactivateSoftwareWithSoftwareDiscoveryDisabledCommand);

            var updateChangedSoftwareStateCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.UpdateChangedSoftware);
            DataLayerHelper.ExecuteCommand(updateChangedSoftwareStateCommand);
        }

        private void CreateMultiFragments()
        {
            var createExecutableRowsCommand = new DirectDbCommand(UpdateSoftwareFromTemplateQueries.CreateExecutableRows);
            DataLayerHelper.ExecuteCommand(createExecutableRowsCommand);
        }
    }
}
