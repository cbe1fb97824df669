/*
 * Synchronizes the volume license agreement type pickup list with the values defined in
 * LISVolumeLicenseAgreementClassBase. Each Name/Value row either adds a pickup row with that Value
 * or overwrites the DisplayString of the existing row. The changed dataset is written back through
 * PickupBroker only when at least one allowed value was loaded.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Valnonex.Common;

using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    internal class ProcessVolumeLicenseAgreementTypesStep : BaseProcessStep
    {
        public override ResourceString StepProgressInfo =>
            GetLocalized("StepProcessingVLATypes");

        [ExcludeFromCodeCoverage]
        public override void Execute()
        {
            const string volumeLicenseAgreementPickupDataTableName = "SPSVolumeLicenseAgreementTypePickup";

            var pickupDataSet = PickupBroker.Instance.GetPickupDataSet();
            var pickupValuesTable = pickupDataSet.Tables[volumeLicenseAgreementPickupDataTableName];

            // Get all allowed Values
            var allowedVolumeLicenseAgreementValues = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("LISVolumeLicenseAgreementClassBase"), "Name as Name, Value as Value", "");

            // With no allowed values, nothing is written back and the existing pickup rows stay
            // untouched; values absent from the class are never removed.
            if (allowedVolumeLicenseAgreementValues.Rows.Count > 0)
            {
                // map all Values
                foreach (DataRow dataRow in allowedVolumeLicenseAgreementValues.Rows)
                {
                    int value = ConvertHelper.ParseInt(dataRow["Value"], 0);
                    // Matching uses only the integer Value, so a renamed entry keeps its row and
                    // ID and just gets the new DisplayString.
                    DataRow[] existingValueRows = PickupBroker.Instance.GetPickupDataTable(volumeLicenseAgreementPickupDataTableName)
                        .Select($"Value = {value}");

                    if (existingValueRows.Length == 0)
                    {
                        // Add the value
                        DataRow newValueRow = pickupDataSet.Tables[volumeLicenseAgreementPickupDataTableName].NewRow();
                        newValueRow["Value"] = value;
                        newValueRow["DisplayString"] = dataRow["Name"].ToString();
                        // New rows get a fresh sequential GUID as ID, while existing rows keep
                        // theirs.
                        newValueRow["ID"] = SequentialGuid.NewSqlGuid();
                        pickupDataSet.Tables[volumeLicenseAgreementPickupDataTableName].Rows.Add(newValueRow);
                    }
                    else // Change the display strings
                    {
                        pickupValuesTable.Select($"Value = {value}").First()["DisplayString"] = dataRow["Name"].ToString();
                    }
                }

                PickupBroker.Instance.UpdatePickupDataSet(pickupDataSet);
            }
        }
    }
}
