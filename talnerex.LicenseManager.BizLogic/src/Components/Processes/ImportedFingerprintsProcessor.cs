/*
 * Gives a state to application fingerprints that have none, or that have a ReportAs link but a
 * state other than Assigned. Those without ReportAs become Imported/AutoImported, and those with
 * it become Assigned/ManuallySet. Each record has its own try, so a failure is logged as an error
 * and the others still get processed.
 */
using Valnonex.Common;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.SPS.DataLayer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public class ImportedFingerprintsProcessor : BusinessProcessContainer
    {
        protected override void ExecuteProcess()
        {
            FragmentRequestBase execute = new FragmentRequestBase("SPSApplicationClassBase",
                ColumnSelectOption.Business, "[Expression-ObjectID] as ObjID, ReportAs");
            // A NULL state matches through the first clause. Example: state Imported with ReportAs
            // set matches and becomes Assigned, while state Assigned never matches, with or
            // without ReportAs.
            execute.Where = string.Format(
                "T(SPSApplicationClassState).State IS NULL OR (T(SPSApplicationClassState).State <> {0} AND ReportAs IS NOT NULL)",
                (int) FingerprintState.Assigned);
            execute.SuppressSecurityColumns = true;
            execute.SuppressTypeIDHelperColumn = true;
            execute.Load();

            var data = execute.DataSet.Tables[execute.SelectTableName];
            LogHelper.LogInfo(string.Format("Process imported fingerprints: {0} fingerprints with empty state were found", data.Rows.Count));
            foreach (System.Data.DataRow dataRow in data.Rows)
            {
                try
                {
                    // A value that is not a Guid makes this cast throw; the catch below logs it,
                    // and the loop moves on.
                    System.Guid objId = (System.Guid) dataRow["ObjID"];
                    if (dataRow["ReportAs"] == System.DBNull.Value)
                    {
                        this.SetFingerprintState(objId, FingerprintState.Imported,
                            FingerprintStateReason.AutoImported);
                    }
                    else
                    {
                        this.SetFingerprintState(objId, FingerprintState.Assigned, FingerprintStateReason.ManuallySet);
                    }
                }
                catch (System.Exception ex)
                {
                    LogHelper.LogError(string.Format("Exception occurred: {0}", ex));
                }
            }
        }

        private void SetFingerprintState(
            System.Guid objId,
            FingerprintState state,
            FingerprintStateReason reason)
        {
            StateManager.Instance.SetState(DataSchemaHelper.SPSApplicationTypeId, objId, state, reason);
        }
    }
}
