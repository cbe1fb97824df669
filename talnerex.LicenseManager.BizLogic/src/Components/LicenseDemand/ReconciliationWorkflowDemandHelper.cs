/*
 * Runs data-only follow-up steps after the reconciliation workflow for demands whose
 * ProcessingStatus is Archive. These steps queue a reset of demands with inconsistent counts,
 * stamp related licenses or demands with a fresh process id and activate that process, and move
 * Archive demands to Unknown. The public steps log exceptions raised inside their try blocks
 * instead of rethrowing them. The internal helpers build status update commands and check whether
 * demands still need reconciliation or the demand processing workflow is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	/// <summary>
	/// Provides method for post reconciliation workflow logic.
	///
	/// Performs datachange only. Should not be involved to rules-processing.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class ReconciliationWorkflowDemandHelper
	{
		/// <summary>
		/// When allDemands is true, the queued work item gets no demand list; when false, the
		/// Archive demands are loaded first and passed in. The work is only queued to the process
		/// manager, not run here.
		/// </summary>
		public static void ResetDemandsWithInconsistentCount(bool allDemands = false)
		{
			LogHelper.LogDebug($"Run {nameof(ResetDemandsWithInconsistentCount)} after reconciliation workflow finished. After batch processing = {allDemands}");
			try
			{
				ResetDemandsWithInconsistentCountExpressionWork work = GetResetInconsistentCountDemandsItem(allDemands);
				BizLogicProcessManager.Instance.Add(work);
			}
			catch (Exception e)
			{
				LogHelper.LogError($"Error occurred during reset LRQs with inconsistent count after reconciliation WF.", e);
			}
		}

		public static void ReactivateRelatedSoftwareLicenses()
		{
			LogHelper.LogDebug("Run ReactivateRelatedSoftwareLicenses after reconciliation workflow finished.");

			// Registration sits outside the try, so a registration failure reaches the caller; a
			// later failure unregisters the process before logging.
			Guid sessionProcessId = ProcessSessionManager.RegisterProcess();
			try
			{
				// Stamps the state of each license whose Software is a software row, or that row's
				// GlobalSoftware, used by some demand in Archive status. The stamp is the session
				// process id that is later passed to activation.
				var command = new DirectDbCommand($@"WITH LicensesToUpdate0 AS
											(
												SELECT lic.[Expression-ObjectID] 
												FROM [SPSAssetClassLicense] AS lic (nolock) 
												INNER JOIN [SPSSoftwareClassBase] AS lsoft (nolock) ON lic.Software = lsoft.ID OR lic.Software = lsoft.GlobalSoftware
												WHERE EXISTS(
													SELECT '' FROM [LCMLicenseDemandClassState] AS dState (nolock)
													INNER JOIN [LCMLicenseDemandClassBase] AS d (nolock) ON d.UsedInTypeLCMLicenseDemandType = dState.[Expression-ObjectID]
													WHERE d.Software = lsoft.ID AND dState.ProcessingStatus = {(int)ReconsolidationStatus.Archive}
												)
											)
											UPDATE licState0 
											SET [SourceProcess] = '{sessionProcessId}'
											FROM [SPSAssetClassLicenseState] AS licState0
											INNER JOIN LicensesToUpdate0 ON licState0.[Expression-ObjectID] = LicensesToUpdate0.[Expression-ObjectID]");
				// Does the same stamping for licenses on software linked through the software
				// relation, matching LicensesValidFrom to the demand's software and
				// LicensesValidFor to the license's software.
				string query1 = $@"WITH LicensesToUpdate1 AS
											(
												SELECT lic.[Expression-ObjectID] 
												FROM [SPSAssetClassLicense] AS lic (nolock) 
												INNER JOIN [SPSSoftwareClassBase] AS lsoft (nolock) ON lic.Software = lsoft.ID OR lic.Software = lsoft.GlobalSoftware
												WHERE EXISTS(
													SELECT '' FROM [LCMLicenseDemandClassState] AS dState (nolock)
													INNER JOIN [LCMLicenseDemandClassBase] AS d (nolock) ON d.UsedInTypeLCMLicenseDemandType = dState.[Expression-ObjectID]
													INNER JOIN [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] AS s2s (nolock) ON d.Software = s2s.LicensesValidFrom
													WHERE s2s.LicensesValidFor = lsoft.ID AND dState.ProcessingStatus = {(int)ReconsolidationStatus.Archive}
												)
											)
											UPDATE licState1 
											SET [SourceProcess] = '{sessionProcessId}'
											FROM [SPSAssetClassLicenseState] AS licState1
											INNER JOIN LicensesToUpdate1 ON licState1.[Expression-ObjectID] = LicensesToUpdate1.[Expression-ObjectID]";

				// Chaining the second query onto the first runs both updates in one ExecuteCommand
				// call.
				command.Add(new DirectDbCommand(query1));

				DataLayerHelper.ExecuteCommand(command);

				BizLogicProcessManager.Instance.ActivateLicenseWithinProcess(sessionProcessId, null);
			}
			catch (Exception e)
			{
				ProcessSessionManager.UnregisterProcess(sessionProcessId);
				LogHelper.LogError($"Error occurred during reactivating licenses after reconciliation WF.", e);
			}
		}

		public static void RemoveEntitlementsForConsolidatedDemands()
		{
			LogHelper.LogDebug("Delete entitlements for consolidated demands after reconciliation workflow finished.");
			try
			{
				Guid processId = ProcessSessionManager.RegisterProcess();

				string filter = GetEntitledDemandsInConsolidatedStateFilter();
				// Stamps the filtered demand states with processId. The remove-all-assignments
				// query built for the same processId joins the same command, so both run in one
				// call before activation.
				var command = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess", $"'{processId}' AS SourceProcess", filter);
				var assignmentRemoveCommand = Assignment.UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId);
				command.Add(assignmentRemoveCommand);

				DataLayerHelper.ExecuteCommand(command);

				BizLogicProcessManager.Instance.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId));
			}
			catch (Exception e)
			{
				LogHelper.Log.Error($"Error occurred trying to delete entitlements for consolidated LRQs after reconciliation WF.", e);
			}
		}

		public static void SetUnknownProcessingStateForAllProcessed()
		{
			LogHelper.LogDebug("Set unknown processing state for all processed LRQs after reconciliation workflow finished.");
			try
			{
				// Moves every demand in Archive status to Unknown in one update.
				UpdateQueryCommand command = GetProcessingStatusUpdateQuery(ReconsolidationStatus.Unknown, $"ProcessingStatus = {(int)ReconsolidationStatus.Archive}");
				DataLayerHelper.ExecuteCommand(command);
			}
			catch (Exception e)
			{
				LogHelper.Log.Error($"Failed to set unknown processing state for LRQs after reconciliation WF.", e);
			}
		}

		/// <summary>
		/// The filter is pasted into the SQL unchanged, so it must be a WHERE condition over
		/// LCMLicenseDemandClassState columns. Matching IDs are gathered in a CTE, then updated by
		/// joining on ID.
		/// </summary>
		internal static UpdateCommand GetProcessingStatusUpdateByIdQuery(ReconsolidationStatus status, string filter)
		{
			string query = $@";WITH DemandState AS
(
	SELECT ID FROM [LCMLicenseDemandClassState] with (nolock) WHERE {filter}
)
UPDATE [LCMLicenseDemandClassState]
SET [ProcessingStatus] = {(int)status}
FROM [LCMLicenseDemandClassState]
INNER JOIN DemandState ON DemandState.ID = [LCMLicenseDemandClassState].ID";

			return new DirectDbCommand(query);
		}

		/// <summary>
		/// Expresses the same status change as an UpdateQueryCommand on the demand state class,
		/// passing the filter to it unchanged.
		/// </summary>
		internal static UpdateQueryCommand GetProcessingStatusUpdateQuery(ReconsolidationStatus status, string filter)
		{
			return new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "ProcessingStatus", $"{(int)status} AS ProcessingStatus", filter);
		}

		/// <summary>
		/// TOP(1) stops at the first match; a non-null result means at least one demand is Dirty or
		/// in ReconcilationProcess.
		/// </summary>
		internal static bool DemandsNeedReconciliationExist()
		{
			const string tableName = "LCMLicenseDemandClassState with (nolock)";
			const string returnColumn = "TOP(1) [ID]";
			string filter =
				$"ProcessingStatus IN ({(int)ReconsolidationStatus.Dirty},{(int)ReconsolidationStatus.ReconcilationProcess})";

			return DataLayerHelper.GetValue(tableName, returnColumn, filter) != null;
		}

		/// <summary>
		/// Looks for at least one instance of the LicenseManagement.ProcessDemands workflow in one
		/// of the listed instance states. It joins the instance to its workflow instance, the
		/// current XAML version and the component that holds the name.
		/// </summary>
		internal static bool RunningWorkflowExists()
		{
			const string tableName = @"PLSLProcessInstanceClassBase i with(nolock)
						INNER JOIN PLSLWorkflowProcessInstanceClassBase wpi with(nolock) ON i.[Expression-ObjectID] = wpi.[Expression-ObjectID] 
						INNER JOIN PLSLXamlComponentClassBase wc with(nolock) ON wpi.Workflow = wc.CurrentVersion
						INNER JOIN PLSLComponentClassBase w with(nolock) ON w.[Expression-ObjectID] = wc.[Expression-ObjectID]";
			const string returnColumn = "TOP(1) i.[ID]";
			const string filter = "w.[Name] = 'LicenseManagement.ProcessDemands' AND i.[State] IN (1, 32, 64)";

			return DataLayerHelper.GetValue(tableName, returnColumn, filter) != null;
		}

		/// <summary>
		/// Matches demands in Archive processing status and Ordered state that have at least one
		/// license assignment row.
		/// </summary>
		static string GetEntitledDemandsInConsolidatedStateFilter()
		{
			string filter = $"ProcessingStatus = {(int)ReconsolidationStatus.Archive} " +
				$"AND State = {(int)LicenseDemandState.Ordered} " +
				$"AND EXISTS(SUBQUERY(LCMLicenseDemandClassLicenseAssignment as da, da.ID, da.[Expression-ObjectID] = base.[Expression-ObjectID]))";

			return filter;
		}

		private static ResetDemandsWithInconsistentCountExpressionWork GetResetInconsistentCountDemandsItem(bool allDemands)
		{
			if (allDemands)
			{
				return new ResetDemandsWithInconsistentCountExpressionWork();
			}

			// Only the object id and license model are loaded for each Archive demand.
			IEnumerable<LicenseDemandInfo> demands = LicenseDemandRepository.GetDemands("[Expression-ObjectID] as ObjectId, LicenseModel", string.Format($"T(LCMLicenseDemandClassState).ProcessingStatus = {(int)ReconsolidationStatus.Archive}"));

			return new ResetDemandsWithInconsistentCountExpressionWork(demands);
		}
	}
}
