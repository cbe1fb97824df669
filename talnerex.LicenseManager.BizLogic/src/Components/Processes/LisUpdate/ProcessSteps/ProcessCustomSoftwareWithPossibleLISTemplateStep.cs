/*
 * Links custom software and its fingerprints to possible LIS catalog templates and refreshes
 * relevant license models. Execute first marks up-to-date software as PossibleCatalogue when a
 * license order number matches a catalog SKU that has a template. It then runs four inserts into
 * SPSSoftwareClassRelevantLicenseModels. Next it loads fingerprints reported as up-to-date
 * software with no template and no match entry, and assigns each one its best match entry. The
 * reported software is marked PossibleCatalogue when that entry supplies a template and is not a
 * blacklist match.
 */
using System;
using System.Data;
using Valnonex.Common;
using Valnonex.Resources;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to process the possible LIS Template of all custom software.
    /// </summary>
    internal class ProcessCustomSoftwareWithPossibleLISTemplateStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepCustomSoftwareWithPossibleLISTemplate"); }
        }

        public override void Execute()
        {
            // Compares the order numbers of base.Licenses with catalog item SKUs and requires the
            // matching item to carry a SoftwareTemplate. Only rows still at Uptodate change; rows
            // in other states keep their state.
            var skuCmd = new UpdateQueryCommand(DataSchemaHelper.SPSSoftwareClassBaseId,
                                          "LisState",
                                          string.Format("{0} AS LisState", (short)LisState.PossibleCatalogue),
                                          string.Format(@"LisState = {0} AND Licenses.T(SPSAssetClassOrder).ManufacturerOrderNumber IS NOT NULL
								AND EXISTS(SUBQUERY(LISLicenseCatalogItemClassBase as match, match.ID, 
											match.SKU = base.Licenses.T(SPSAssetClassOrder).ManufacturerOrderNumber AND match.SoftwareTemplate IS NOT NULL))", (short)LisState.Uptodate)
                );
            skuCmd.Execute();

            UpdateSoftwareRelevantLicenseModels();
            
            var data = GetFingerprintsAssignedToCustomSoftware();

            if (data.Count <= 0) return;

            foreach (DataRow fingerprintRow in data)
            {
                // Starts as Guid.Empty and stays so when UpdateFingerprintMatchId finds no match,
                // matches a blacklist entry or reads no template ID. Only a changed value marks
                // the software.
                var templateId = Guid.Empty;
                UpdateFingerprintMatchId(fingerprintRow, ref templateId);

                if (templateId != Guid.Empty)
                {
                    var objectID = ConvertHelper.ParseGuid(fingerprintRow["SoftwareObjID"]);
                    LisCatalog.Instance.SetLisState(objectID, LisState.PossibleCatalogue);
                }
            }
        }

        /// <summary>
        /// Writes ClassifiedUsing for one fingerprint and hands the template back through the ref
        /// parameter. Every early path leaves the caller's variable unchanged.
        /// </summary>
        private void UpdateFingerprintMatchId(DataRow fingerprintRow, ref Guid templateId)
        {
            var applicationId = ConvertHelper.ParseGuid(fingerprintRow["ID"], Guid.Empty);
            var inventoryOUReference = ConvertHelper.ParseGuid(fingerprintRow["OU"]);
            
            var versionString = ConvertHelper.ParseString(fingerprintRow["Version"], String.Empty);
            // Only the name and manufacturer pass through XmlCharacterWhitelist before the lookup;
            // the version string is used as read.
            var fingerprintName = FingerprintAssignment.XmlCharacterWhitelist(ConvertHelper.ParseString(fingerprintRow["Name"], String.Empty));
            var fingerprintManufacturer = FingerprintAssignment.XmlCharacterWhitelist(ConvertHelper.ParseString(fingerprintRow["Manufacturer"], String.Empty));

            var matchEntries = FingerprintAssignment.GetMatchEntries(fingerprintName, fingerprintManufacturer, versionString);
            // The choice among the candidate entries also receives the fingerprint's OU reference.
            var bestMatchEntry = FingerprintAssignment.GetActualMatchEntry(matchEntries, inventoryOUReference);

            if (bestMatchEntry == null)
                return;

            var matchEntryId = ConvertHelper.ParseGuid(bestMatchEntry["MatchID"], Guid.Empty);

            // Assigned match id to software fingerprint
            var cmd = new UpdateQueryCommand(
                DataSchemaHelper.SPSApplicationClassBaseId,
                "ClassifiedUsing",
                string.Format("'{0}' AS ClassifiedUsing", matchEntryId),
                string.Format("ID = '{0}'", applicationId));

            DataLayerHelper.ExecuteCommand(cmd);
            
            // Return template for the processed custom software to be updated in a later step
            // Ignore the template (beside the match id) if the match is on a blacklist item
            bool isBlackListEntryMatch = ConvertHelper.ParseInt(bestMatchEntry["IgnoreReason"], 0) > 0;
            if (!isBlackListEntryMatch)
            {
                templateId = ConvertHelper.ParseGuid(bestMatchEntry["SoftwareTemplateID"], Guid.Empty);
            }
        }
        
        /// <summary>
        /// Loads only fingerprints whose ReportAs software is Uptodate and has no Template, and
        /// whose ClassifiedUsing is NULL. Fingerprints assigned by an earlier run are therefore not
        /// processed again.
        /// </summary>
        private DataRowCollection GetFingerprintsAssignedToCustomSoftware()
        {
            // find all fingerprints with a match in LIS but without a software template (custom software)
            var request = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId,
                "ID, Name, Manufacturer, Version, Language, ReportAs.[Expression-ObjectID] AS SoftwareObjID, ClassifiedUsing.SoftwareTemplate.ID AS SoftwareTemplateID, T(SpsCommonClassBase).OU as OU");
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Where = string.Format("ReportAs.LisState = {0} AND ReportAs.Template IS NULL AND ClassifiedUsing IS NULL", (int)LisState.Uptodate);
            request.Load();

            var partialTable = request.DataSet.Tables[request.ClassName];

            return partialTable.Rows;
        }

        /// <summary>
        /// Each of the four inserts skips software object and license model pairs that are already
        /// present, so repeated runs add only missing pairs. CreatedByLIS is 1 for the three
        /// catalog-based inserts and 0 for the license-based one.
        /// </summary>
        public void UpdateSoftwareRelevantLicenseModels()
        {
            AddRelevantModelDirectlyFromSoftware();

            AddRelevantLicenseModelsFromLisCatalog();

            AddRelevantLicenseModelsForDowngradesFromLisCatalog();

            AddRelevantLicenseModelsForLicenseDowngrades();
        }

        /// <summary>
        /// Add the license model of the software template as relevant model for all software entries having a template.
        /// </summary>
        private void AddRelevantModelDirectlyFromSoftware()
        {
            // Source rows come from SPSSoftwareClassBase, and each template's license model is
            // written for the same object, so software whose template has no license model adds
            // nothing.
            var insert = new InsertQueryCommand(
                DataSchemaHelper.SPSSoftwareClassRelevantLicenseModelsId,
                "CreatedByLIS, LicenseModel, UsedInTypeSPSSoftwareType",
                true,
                DataSchemaHelper.SPSSoftwareClassBaseId,
                @"1 AS CreatedByLIS, Template.LicenseModel as LicenseModel, UsedInTypeSPSSoftwareType as UsedInTypeSPSSoftwareType",
                @"Template IS NOT NULL AND Template.LicenseModel IS NOT NULL AND NOT EXISTS(Subquery(SPSSoftwareClassRelevantLicenseModels as rlm, rlm.ID, 
							rlm.[Expression-ObjectID] = base.[Expression-ObjectID] AND 
							rlm.LicenseModel = base.Template.LicenseModel ))"
            );
            insert.Execute();
        }

        /// <summary>
        /// Add all relevant models for all entries pointing to a software definition in the LIS catalog.
        /// </summary>
        private void AddRelevantLicenseModelsFromLisCatalog()
        {
            // A catalog item applies to each software whose Template equals the item's
            // SoftwareTemplate. DISTINCT drops duplicate pairs within the statement, while NOT
            // EXISTS checks only rows present before it runs.
            var cmd = new DirectDbCommand(@"INSERT INTO SPSSoftwareClassRelevantLicenseModels(CreatedByLIS, LicenseModel, UsedInTypeSPSSoftwareType)
					SELECT DISTINCT 
					1, ci.LicenseModel, soft.[Expression-ObjectID] 
					FROM LISLicenseCatalogItemClassBase ci
					INNER JOIN SPSSoftwareClassBase soft ON ci.SoftwareTemplate = soft.Template
					WHERE ci.LicenseModel IS NOT NULL AND NOT EXISTS(SELECT '' FROM SPSSoftwareClassRelevantLicenseModels rlm WHERE rlm.LicenseModel = ci.LicenseModel AND rlm.[Expression-ObjectID] = soft.[Expression-ObjectID] )
				");
            cmd.Execute();
        }

        /// <summary>
        /// Add all relevant models for all LIS software's relations with licensing/license upgrade rights.
        /// </summary>
        private void AddRelevantLicenseModelsForDowngradesFromLisCatalog()
        {
            // The model goes to s1, the software on the LicensesValidFrom side of a relation whose
            // LicensesValidFor side is the catalog-matched software s. Example: catalog model M
            // for software A, plus a relation with A as valid-for and B as valid-from, makes M
            // relevant for B's object.
            var cmd = new DirectDbCommand(@"INSERT INTO SPSSoftwareClassRelevantLicenseModels(CreatedByLIS, LicenseModel, UsedInTypeSPSSoftwareType)
					SELECT DISTINCT 
					1, ci.LicenseModel, s1.[Expression-ObjectID] 
					FROM LISLicenseCatalogItemClassBase ci
					INNER JOIN SPSSoftwareClassBase s ON ci.SoftwareTemplate = s.Template
					INNER JOIN [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] sr ON sr.LicensesValidFor = s.ID
					INNER JOIN SPSSoftwareClassBase s1 ON sr.LicensesValidFrom = s1.ID
					WHERE ci.LicenseModel IS NOT NULL AND NOT EXISTS(SELECT '' FROM SPSSoftwareClassRelevantLicenseModels rlm WHERE rlm.LicenseModel = ci.LicenseModel AND rlm.[Expression-ObjectID] = s1.[Expression-ObjectID] )");
            cmd.Execute();
        }

        /// <summary>
        /// Add all relevant models for all new software's relations with licensing/license upgrade rights.
        /// </summary>
        private void AddRelevantLicenseModelsForLicenseDowngrades()
        {
            // Uses the same relation walk as above, but the model comes from license assets of
            // software s that have AllowDowngrades = 1, and rows are marked CreatedByLIS 0.
            var cmd = new DirectDbCommand(@"INSERT INTO SPSSoftwareClassRelevantLicenseModels(CreatedByLIS, LicenseModel, UsedInTypeSPSSoftwareType)
					SELECT DISTINCT 
					0, l.LicenseModel, s1.[Expression-ObjectID] 
					FROM SPSAssetClassLicense l
					INNER JOIN SPSSoftwareClassBase s ON l.Software = s.ID
					INNER JOIN [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] sr ON sr.LicensesValidFor = s.ID
					INNER JOIN SPSSoftwareClassBase s1 ON sr.LicensesValidFrom = s1.ID
					WHERE l.AllowDowngrades = 1 AND NOT EXISTS(SELECT '' FROM SPSSoftwareClassRelevantLicenseModels rlm WHERE rlm.LicenseModel = l.LicenseModel AND rlm.[Expression-ObjectID] = s1.[Expression-ObjectID] )");
            cmd.Execute();
        }
        
        #endregion
    }
}
