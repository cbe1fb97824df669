/*
 * Removes every license assignment of one demand as a batch of data-layer commands tagged with a
 * newly registered process id, then hands that process to license activation.
 * RemoveAllDemandAssignments stamps the demand's state with the process id.
 * GetRemoveAllAssignmentsQuery then uses that stamp to find the affected licenses and assignment
 * rows, delete the assignments, and queue statistics and state recalculation.
 */
using System;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment
{
    public class UnAssignmentLicenseDemandManager
    {
        private UnAssignmentLicenseDemandManager()
        {
        }

        internal void RemoveAllDemandAssignments(Guid demandObjectId)
        {
            // The process id is the key that every later command filters on. It is unregistered
            // here only when an exception occurs.
            Guid processId = ProcessSessionManager.RegisterProcess();

            try
            {
                // TopClause 1 with a read-uncommitted load only tests whether any assignment row
                // exists for the demand.
                var request = new FragmentRequestReport(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassLicenseAssignment"),
                    "ID")
                    {
                        Where = string.Format("[Expression-ObjectID] = '{0}'", demandObjectId),
                        TopClause = 1,
                        SuppressSecurityColumns = true,
                        SuppressTypeIDHelperColumn = true
                    };

                using (var transaction = new SPSTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    request.Load(transaction);
                }

                // When no row exists, nothing is changed, but activation below still runs for the
                // registered process.
                if (request.DataSet.Tables[request.SelectTableName].Rows.Count > 0)
                {
                    // whether there are allocations, then apply changes

                    var cmd = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
                           "SourceProcess",
                           string.Format("'{0}' AS SourceProcess", processId),
                           string.Format("[Expression-ObjectID] = '{0}'", demandObjectId));
                    // The demand state is stamped first, because the license stamp and the delete
                    // both filter on that SourceProcess value.
                    cmd.Add(GetRemoveAllAssignmentsQuery(processId));

                    DataLayerHelper.ExecuteCommand(cmd);
                }
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(processId);

                // Rethrowing after unregistering means activation is not reached for a failed run.
                throw;
            }

            // ongoing checks: software, licence model and license library
            BizLogicProcessManager.Instance.ActivateLicenseWithinProcess(processId, null);
        }

        public CommandBase GetRemoveAllAssignmentsQuery(Guid processId)
        {
            // Licenses are stamped before the delete is appended, because their filter reaches
            // them through the DemandAssignments rows that the delete removes.
            var cmd = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseStateId,
                   "SourceProcess",
                   string.Format("'{0}' AS SourceProcess", processId),
                   string.Format("T(SPSAssetClassLicense).=DemandAssignments.=T(LCMLicenseDemandClassState).=SourceProcess = '{0}'", processId));

            var deleteCmd = new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassLicenseAssignmentId,
               string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

            DataLayerHelper.AppendCommand(cmd, deleteCmd);

            LogHelper.WriteStackTrace2Log(processId, false);

            // License statistics, license state reset and software statistics are appended in this
            // order to the same command, all keyed by the process id.
            CommandBase statsCmd = LicenseDemandStatistics.RecalculateLicenseStatistics(processId);
            DataLayerHelper.AppendCommand(cmd, statsCmd);

            var resetCmd = LicenseDemandManager.Instance.ResetLicenseState(processId);
            DataLayerHelper.AppendCommand(cmd, resetCmd);

            statsCmd = LicenseDemandStatistics.RecalculateSoftwareStatistics(processId);
            DataLayerHelper.AppendCommand(cmd, statsCmd);

            return cmd;
        }

        /// <summary>
        /// A single shared instance is created at type initialization, and the private constructor
        /// keeps outside code from creating more.
        /// </summary>
        public static UnAssignmentLicenseDemandManager Instance { get; protected set; } = new UnAssignmentLicenseDemandManager();
    }
}
