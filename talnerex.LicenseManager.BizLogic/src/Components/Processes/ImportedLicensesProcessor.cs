/*
 * Moves licenses that have no state yet into the InActive state with reason Imported, after first
 * clearing any license assignments they hold. ExecuteProcess refreshes license and software
 * statistics, then loads two groups of null-state licenses: those whose ID no
 * SPSAssetClassLicenseBaseLicense row names as BaseLicense, and those whose ID some row does. Each
 * group goes to ProcessLicenses, which handles one license at a time. RemoveAllAssignments runs
 * inside its own work-process session, and the state is set only when that call returns without
 * throwing.
 */
using Valnonex.WorkProcess.Core.StateManager;
using System;
using System.Data;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using WorkProcessSessionManager = Valnonex.WorkProcess.Core.Components.ProcessSessionManager;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
	public class ImportedLicensesProcessor : BusinessProcessContainer
	{
		/// <summary>
		/// Optional override for the process manager. While it is null, the BizlogicProcessManager
		/// property falls back to BizLogicProcessManager.Instance.
		/// </summary>
		private IBizlogicProcessManager _processManager;

		protected override void ExecuteProcess()
		{
			// Statistics are refreshed before any license query. A failure there is only logged,
			// so the import still runs.
			RecalculateStatistics();
			// Selects only the object ID, aliased ObjID, which ProcessLicenses unboxes as a Guid.
			// This first query takes null-state licenses that no association row uses as
			// BaseLicense.
			var fragmentRequest = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.SecurityColumns, "[Expression-ObjectID] as ObjID");
			fragmentRequest.Where = @"T(SPSAssetClassLicenseState).State IS NULL 
	            AND NOT EXISTS(SUBQUERY(SPSAssetClassLicenseBaseLicense as assoc, assoc.ID, assoc.BaseLicense = base.ID))";
			fragmentRequest.SuppressSecurityColumns = true;
			fragmentRequest.SuppressTypeIDHelperColumn = true;
			fragmentRequest.Load();
			DataRowCollection rows = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName].Rows;
			LogHelper.WriteLog(
				String.Format("Process imported licenses: {0} licenses with empty state was found",
				              rows.Count), LogType.INFO);

			ProcessLicenses(rows);

			// Second pass with the opposite EXISTS condition, so no license can appear in both
			// result sets.
			fragmentRequest = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.SecurityColumns, "[Expression-ObjectID] as ObjID");
			fragmentRequest.Where = string.Format(@"T(SPSAssetClassLicenseState).State IS NULL 
				AND EXISTS(SUBQUERY(SPSAssetClassLicenseBaseLicense as assoc, assoc.ID, assoc.BaseLicense = base.ID))");
			fragmentRequest.SuppressSecurityColumns = true;
			fragmentRequest.SuppressTypeIDHelperColumn = true;
			fragmentRequest.Load();
			rows = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName].Rows;
			LogHelper.WriteLog(
				String.Format("Process imported licenses: {0} update licenses with empty state was found",
				              rows.Count), LogType.INFO);

			ProcessLicenses(rows);
		}

		private void RecalculateStatistics()
		{
			try
			{
				LogHelper.WriteLog("Recalculating license statistics.", LogType.DEBUG);
				// Both recalculations share one try, so if the license command throws, the
				// software command is skipped as well.
				DataLayerHelper.ExecuteCommand(License.LicenseManager.Instance.GetRecalculateStatisticsQuery());
				LogHelper.WriteLog("Recalculating software statistics.", LogType.DEBUG);
				DataLayerHelper.ExecuteCommand(Software.Instance.GetRecalculateStatisticsQuery());
			}
			catch (Exception ex)
			{
                LogHelper.Log.Error(string.Format("Exception occurred in {0} when recalculating statistics: {1}", this.GetType().Name, ex));
			}
		}

		private void ProcessLicenses(DataRowCollection licenses)
		{
			foreach (DataRow row in licenses)
			{
				// Each license has its own try block, so one failing license is logged and the
				// loop moves on. If RemoveAllAssignments throws, SetState is skipped and the
				// license keeps a null state, so it matches these queries again on a later run.
				var licenseObjectId = (Guid) row["ObjID"];
				try
				{
					// if it isn't run F5 when Importing, demand for this license will not be removed
					RemoveAllAssignments(licenseObjectId);
					StateManager.Instance.SetState(
						DataSchemaHelper.SPSAssetTypeLicenseId, 
						licenseObjectId, 
						LicenseState.InActive,
                        LicenseStateReason.Imported);
				}
                catch (Exception ex)
                {
                    LogHelper.Log.Error("Exception occurred: {0}", ex);
                }
            }
		}

		/// <summary>
		/// Virtual and settable so another IBizlogicProcessManager can be used; assigning null
		/// brings back the singleton fallback.
		/// </summary>
		public virtual IBizlogicProcessManager BizlogicProcessManager
		{
			get { return _processManager ?? BizLogicProcessManager.Instance; }
			set { _processManager = value; }
		}
        private void RemoveAllAssignments(Guid licenseObjectId)
        {
            // A fresh session id per license. Every exit path either unregisters it or passes it
            // to ActivateDemandWithinProcess.
            Guid processId = WorkProcessSessionManager.RegisterProcess();
            bool hasAssignments;
            try
            {
                var assignmentCountQuery = new FragmentRequestBase("LCMLicenseDemandClassLicenseAssignment", ColumnSelectOption.SecurityColumns,
                    "COUNT(base.*) as Result");
                // Counts LCMLicenseDemandClassLicenseAssignment rows whose AssignedLicense is this
                // license. The single row's Result column decides the branch below.
                assignmentCountQuery.Where = string.Format("AssignedLicense.[Expression-ObjectID] = '{0}'", licenseObjectId);
                assignmentCountQuery.SuppressSecurityColumns = true;
                assignmentCountQuery.SuppressTypeIDHelperColumn = true;
                assignmentCountQuery.Load();
                hasAssignments = (int)assignmentCountQuery.DataSet.Tables[0].Rows[0]["Result"] > 0;
                if (hasAssignments)
                {
                    // Stamps processId into SourceProcess on this license's state row, then
                    // appends the unassignment command for the same process id, so both run in one
                    // ExecuteCommand call.
                    var filterForInactiveLicense = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseStateId, "SourceProcess", String.Format("'{0}' AS SourceProcess", processId), String.Format("[Expression-ObjectID] = '{0}'", licenseObjectId));
                    filterForInactiveLicense.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));
                    DataLayerHelper.ExecuteCommand(filterForInactiveLicense);
                }
            }
            catch (Exception)
            {
                // The session is unregistered here on failure, so an aborted run leaves no
                // registration behind. On success it stays open for the activation below.
                WorkProcessSessionManager.UnregisterProcess(processId);
                throw;
            }
            // hasAssignments is definitely assigned here because the catch block always rethrows.
            if (hasAssignments)
            {
                BizlogicProcessManager.ActivateDemandWithinProcess(processId);
            }
            else
            {
                // With no assignments there is nothing to activate, so the session is closed at
                // once.
                WorkProcessSessionManager.UnregisterProcess(processId);
            }
        }

    }
}
