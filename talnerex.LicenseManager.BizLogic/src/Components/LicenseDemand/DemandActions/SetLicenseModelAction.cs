/*
 * Assigns one license model to a list of demands and resets them so that they are reprocessed. It
 * registers a process session and builds a composite command: the model update, then count
 * recalculation, consolidation reset, state reset, source and assignment removal, and journaling.
 * It executes that command once, queues deferred work for server-statistics count expressions, and
 * reactivates the license requirement of each demand. The process id is returned on success. On
 * failure the session is unregistered and the exception rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.DemandActions {
	internal class SetLicenseModelAction {
		/// <summary>
		/// Shared by every query builder through DemandObjectIdFilter, so all commands affect the
		/// same demand set.
		/// </summary>
		private readonly List<Guid> _demandObjIdList;
		private readonly Guid _licenseModelId;
		private IBizlogicProcessManager _processManager;

		/// <summary>
		/// Returns the injected manager, or the singleton when none was assigned.
		/// </summary>
		public virtual IBizlogicProcessManager BizlogicProcessManager {
			get => _processManager ?? BizLogicProcessManager.Instance;
			set => _processManager = value;
		}

		public SetLicenseModelAction(List<Guid> demandObjIdList, Guid licenseModelId) {
			_demandObjIdList = demandObjIdList;
			_licenseModelId = licenseModelId;
		}

		public Guid Execute() {
			LogHelper.LogDebug($"Setting LicenseModel for {_demandObjIdList.Count} license demands");
			// Registered first because its id is stamped into SourceProcess by the state reset. It
			// is also passed to the consolidation reset and the assignment removal, which ties all
			// their changes to this process.
			var processId = Valnonex.WorkProcess.Core.Components.ProcessSessionManager.RegisterProcess();

			try {
				// The new model's count expression decides whether Count is recalculated inside
				// the batch or deferred to background work.
				var countExpression = talnerex.LicenseManager.BizLogic.Repository.LicenseModelRepository.GetCountExpression(_licenseModelId);
				var updateCommand = GetLicenseModelUpdateCommand();
				var recalculateCommand = GetDemandCountRecalculateQuery(countExpression);
				var demandsConsolidationResetCmd = GetResetConsolidatedDemandsQuery(processId);
				var resetStateAndCountsCommand = GeResetDemandStateAndLicensesCountsQuery(processId);
				var deleteSourcesCmd = GetSourcesDeleteQuery();
				var deleteAssignmentsCommand = UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId);
				// Built before the batch executes, so it still sees the old LicenseModel values.
				// Built afterwards, it would find every demand already on the new model and
				// journal nothing.
				var insertJournalCommand = GetJournalLicenseModelChangedCreateQuery();

				// The update command acts as the container, and the others are appended in order.
				// The state reset copies Count into MissingLicensesCount, so it comes after the
				// recalculation.
				var commandBase = updateCommand;
				if (recalculateCommand != null) commandBase.Add(recalculateCommand);
				commandBase.Add(demandsConsolidationResetCmd);
				commandBase.Add(resetStateAndCountsCommand);
				commandBase.Add(deleteSourcesCmd);
				commandBase.Add(deleteAssignmentsCommand);
				if (insertJournalCommand != null) commandBase.Add(insertJournalCommand);

				DataLayerHelper.ExecuteCommand(commandBase);

				// Recalculation was left out of the batch for these expressions, so a work item
				// carrying the demand ids and the expression is queued instead.
				if (countExpression.Contains("LCMLicenseDemandClassServerStatistics")) {
					BizLogicProcessManager.Instance.Add(new ResetDemandsWithInconsistentCountExpressionWork(_demandObjIdList.ToArray(), countExpression));
				}

				_demandObjIdList.ForEach(id => BizLogicStateManager.Instance.ActivateLicenseRequirement(id, true));
			} catch (Exception) {
				Valnonex.WorkProcess.Core.Components.ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			return processId;
		}

		/// <summary>
		/// Sets the new model, clears OriginalLicenseModel and marks the model as set manually, for
		/// every listed demand.
		/// </summary>
		private UpdateQueryCommand GetLicenseModelUpdateCommand() {
			return new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
				"LicenseModel, OriginalLicenseModel, LicenseModelSetManually",
				$"'{_licenseModelId}' AS LicenseModel, NULL as OriginalLicenseModel, 1 as LicenseModelSetManually",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", _demandObjIdList));
		}

		/// <summary>
		/// Returns null for server-statistics expressions, which Execute then skips. Otherwise it
		/// only touches demands with RecalculateCountAutomatically = 1 whose Count differs from the
		/// expression.
		/// </summary>
		private UpdateQueryCommand GetDemandCountRecalculateQuery(string countExpression) {
			if (countExpression.Contains("LCMLicenseDemandClassServerStatistics")) {
				return null;
			}
			return new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
				"[Count]",
				countExpression + " as [Count]",
				$"{DemandObjectIdFilter} AND RecalculateCountAutomatically = 1 AND [Count] <> {countExpression}");
		}

		/// <summary>
		/// Resets to Unsatisfied with reason LicenseModelSelected, all licenses missing and none
		/// assigned. Ignored demands and demands satisfied through consolidation keep their state.
		/// </summary>
		private UpdateQueryCommand GeResetDemandStateAndLicensesCountsQuery(Guid processId) {
			var filter = $@"{DemandObjectIdFilter} AND 
                            State <> {DemandState.Ignored} AND 
                            NOT(State = {DemandState.Satisfied} AND Reason = {SatisfactionReason.Consolidation})";
			return new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
				"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
				$@"{DemandState.Unsatisfied} AS State, 
                    {SatisfactionReason.LicenseModelSelected} AS Reason, 
                    '{processId}' AS SourceProcess, 
                    T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 
                    0 AS AssignedLicensesCount",
				filter);
		}

		/// <summary>
		/// Removes only the sources of type LicenseContract for these demands; sources of other
		/// types remain.
		/// </summary>
		private DeleteQueryCommand GetSourcesDeleteQuery() {
			var applicationIdsInCondition = DataLayerHelper.BuildInCondition("SourceDemand.[Expression-ObjectID]", _demandObjIdList);
			return new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId,
				$"Source = {DemandSource.LicenseContract} AND {applicationIdsInCondition}");
		}

		/// <summary>
		/// Delegates to LicenseDemandManager and passes a condition that excludes rows whose reason
		/// is Consolidation.
		/// </summary>
		private CommandBase GetResetConsolidatedDemandsQuery(Guid processId) {
			return LicenseDemandManager.Instance.ResetConsolidatedDemands(processId, _demandObjIdList.ToArray(), "Reason <> " + SatisfactionReason.Consolidation);
		}

		/// <summary>
		/// Adds one journal entry per demand whose current model differs from the new one. A null
		/// model parses as Guid.Empty and is journaled as a change from Guid.Empty. Returns null
		/// when every demand already has the model, so Execute adds nothing.
		/// </summary>
		private InsertQueryCommand GetJournalLicenseModelChangedCreateQuery() {
			var table = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId,
				"[Expression-ObjectID] AS ObjID, LicenseModel AS LicenseModel",
				DemandObjectIdFilter);

			var newLicenseModelEntries = new List<Valnonex.Contracts.Platform.Journal.JournalEntry>();

			foreach (System.Data.DataRow rw in table.Rows) {
				var objid = Valnonex.Common.ConvertHelper.ParseGuid(rw["ObjID"]);
				var actualValue = Valnonex.Common.ConvertHelper.ParseGuid(rw["LicenseModel"], Guid.Empty);

				if (actualValue == _licenseModelId) {
					continue;
				}

				var entry = JournalHelper.CreateEntryDemandLicenseModelChanged(objid, actualValue, _licenseModelId);
				newLicenseModelEntries.Add(entry);
			}

			if (newLicenseModelEntries.Any()) {
				return DataLayerHelper.GetMultipleDistinctEntriesInsertToJournalCommand(newLicenseModelEntries);
			}
			return null;
		}

		private string DemandObjectIdFilter => DataLayerHelper.BuildInCondition("[Expression-ObjectID]", _demandObjIdList);
	}
}
