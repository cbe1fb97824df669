/*
 * Handles LIS license models flagged Obsolete. A model still referenced by software, license
 * demands or license assets gets a discontinued change request raised once, tracked by its
 * ObsoleteCRRaised flag. An unreferenced model is deleted. Usage counts use the model's class
 * record ID, while deletion, the event and the flag update use its object ID.
 */
using System;
using System.Data;
using Valnonex.Common;
using Valnonex.Resources;
using Valnonex.Services.Description.Contracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to process all deleted LIS license models
    /// </summary>
    internal class ProcessDeletedLicenseModelsStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepProcessingLicenseModels"); }
        }

        public override void Execute()
        {
            var data = GetObsoleteLicenseModels();
            LogHelper.Log.Info($"LIS Update: {data.Count} obsolete License Models were found");
            foreach (DataRow licenseModelRow in data)
            {
                // The direct casts expect both columns to hold GUID values for every loaded row.
                var modelId = (Guid)licenseModelRow["ModelID"];
                var modelObjId = (Guid)licenseModelRow["ModelObjID"];

                LogHelper.Log.Debug("LIS Update: Process License Model '{0}'", modelObjId);

                if (LicenseModelIsUsed(modelId))
                {
                    // A NULL flag parses to false, so such a model gets its first request.
                    var crRaised = ConvertHelper.ParseBool(licenseModelRow["ObsoleteCRRaised"], false);
                    if (!crRaised)
                    {
                        RaiseLicenseModelDiscontinuedCREvent(modelObjId);
                    }
                }
                else
                {
                    TryDeleteLicenseModel(modelObjId);
                }
            }
        }

        private void TryDeleteLicenseModel(Guid licenseModelObjId)
        {
            try
            {
                // The object is fetched by the LCMLicenseModelType type ID and the model's object
                // ID, not by the ModelID used in the usage checks.
                var spsObject = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseModelType"), licenseModelObjId);
                spsObject.Delete();
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        private void RaiseLicenseModelDiscontinuedCREvent(Guid licenseModelObjId)
        {
            // raise change request to notify the user
            ComplienceRuleHelper.RaiseCREvent(ComplienceRuleHelper.LicenseModelDiscontinued, SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseModelType"), licenseModelObjId);
            // Set after the event, so later runs read ObsoleteCRRaised = 1 and do not raise the
            // request again while the model stays in use.
            var crCmd = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseModelClassBaseId, "ObsoleteCRRaised", "1 as ObsoleteCRRaised", $"[Expression-ObjectID] = '{licenseModelObjId}'");
            crCmd.Execute();
        }

        private DataRowCollection GetObsoleteLicenseModels()
        {
            var request = new FragmentRequestBase("LCMLicenseModelClassBase",
                                                         ColumnSelectOption.Selected,
                                                         @"
                    ID AS ModelID,
                    [Expression-ObjectID] AS ModelObjID,
                    ObsoleteCRRaised");
            request.Where = "Obsolete = 1";
            request.Load();

            var table = request.DataSet.Tables[request.SelectTableName];
            return table.Rows;
        }

        /// <summary>
        /// Checks software, then demands, then license assets, and returns at the first class with
        /// a nonzero count, so the later counts are skipped.
        /// </summary>
        private static bool LicenseModelIsUsed(Guid licenseModelId)
        {
            var modelsCount = GetEntityCountByLicenseModel("SPSSoftwareClassBase", licenseModelId);
            if (modelsCount > 0)
            {
                return true;
            }

            var demandsCount = GetEntityCountByLicenseModel("LCMLicenseDemandClassBase", licenseModelId);
            if (demandsCount > 0)
            {
                return true;
            }

            var licensingsCount = GetEntityCountByLicenseModel("SPSAssetClassLicense", licenseModelId);
            if (licensingsCount > 0)
            {
                return true;
            }

            return false;
        }

        private static int GetEntityCountByLicenseModel(string className, Guid licenseModelId)
        {
            // Returns the single COUNT row. The where clause compares the class's LicenseModel
            // column with the model's class record ID, and the security and type helper columns
            // are suppressed so the first table holds just the result.
            var request = new FragmentRequestBase(className, ColumnSelectOption.Selected, "COUNT(base.*) as Result");
            request.Where = $"LicenseModel = '{licenseModelId}'";
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;

            request.Load();

            return (int)request.DataSet.Tables[0].Rows[0]["Result"];
        }
        #endregion
    }
}
