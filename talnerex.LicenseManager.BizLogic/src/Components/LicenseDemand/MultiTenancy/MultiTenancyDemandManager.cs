/*
 * Relocates license demands for a set of object ids under a relocation context supplied by a
 * subclass, then restarts their processing. RelocateDemands() only queues a work item with the
 * process manager. The overload taking a flag does the work: it registers a process id, runs one
 * combined database command built from the subclass's update queries plus shared steps, optionally
 * re-enables tenants, and activates the licenses and demands tied to that process id. Subclasses
 * supply the source, ownership, computer inventory and target-tenant parts.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using Valnonex.WorkProcess.Core.Components;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy
{
	internal abstract class MultiTenancyDemandManager
	{
		protected readonly Guid[] ObjIds;

		protected MultiTenancyDemandManager(Guid[] objIds)
		{
			ObjIds = objIds;
		}

		protected abstract RelocateContext Context { get; }

		internal virtual void RelocateDemands()
		{
			var relocateDemandsWork = new RelocateDemandsWork(ObjIds, Context, true);
			BizLogicProcessManager.Instance.Add(relocateDemandsWork);
		}

        internal Guid[] RelocateDemands(bool reenableTenant)
        {
	        var processId = ProcessSessionManager.RegisterProcess();
	        // Stays empty when company codes are not in use, so callers get an empty array rather
	        // than null.
	        var tenantsToEnable = new Guid[0];

			try
			{
				ExecuteRelocateDemandsQuery(processId);

				if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
				{
					tenantsToEnable = GetDemandTargetTenants(processId);

					if (reenableTenant)
					{
						EnableDemandTenants(tenantsToEnable);
					}
				}
			}
			catch (Exception x)
			{
				// Registration is undone only on failure; on success the process id is still
				// needed by ReactivateLicenseAndDemand below.
				ProcessSessionManager.UnregisterProcess(processId);
				LogHelper.Log.Error($"Failed to relocate demands(count = {ObjIds.Length}), context({Context})", x);
				throw;
			}

			ReactivateLicenseAndDemand(processId);

            return tenantsToEnable;
        }

        protected abstract UpdateQueryCommand GetComputerInventoryUpdateQuery();

		protected abstract UpdateQueryCommand CreateSourceProcessUpdateQuery(Guid processId);

		protected virtual UpdateQueryCommand GetRelocateUpdateQuery(Guid processId)
		{
			var updateSourceQuery = CreateSourceProcessUpdateQuery(processId);
			var updateStateAndCountsQuery = CreateStateAndCountsUpdateQuery(processId);
			var updateOwnershipQuery = CreateOwnershipUpdateQuery(processId);

			// The source query object itself is extended and returned. The state-and-counts update
			// selects rows by SourceProcess = processId, so it is appended after the source
			// update.
			var result = updateSourceQuery;
			result.Add(updateStateAndCountsQuery);
            result.Add(updateOwnershipQuery);
            return result;
		}

        private void ExecuteRelocateDemandsQuery(Guid processId)
        {
            var query = GetRelocateUpdateQuery(processId);
            // Everything goes into one command run by a single ExecuteCommand call: assignment
            // removal for the process, then the pool priority recalculation procedure, then the
            // inventory update when company codes are used.
            query.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));
	        query.Add(new DirectDbCommand("exec [dbo].[usp_LCM_RecalculateEntitlementsLicensePoolPriority]"));

			if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
			{
				var computerInventoryQuery = GetComputerInventoryUpdateQuery();
				query.Add(computerInventoryQuery);
			}

			DataLayerHelper.ExecuteCommand(query);
		}

		private void ReactivateLicenseAndDemand(Guid processId)
		{
			// Only demands left in the Checking state by CreateStateAndCountsUpdateQuery are
			// reactivated.
			var demandConditionWithInitialState = $"T({SPSLCMLicenseDemandClassStateID.__ClassLogicalName}).State = {eLCMLicenseDemandClassStates.Checking}";

			BizLogicProcessManager.Instance.ActivateObjectWithinProcess(
				new LicenseActivationDescriptor(processId),
				new DemandActivationDescriptor(processId, demandConditionWithInitialState));
		}

		private void EnableDemandTenants(Guid[] tenantObjIds)
		{
			// With no target tenants, invalid demands are removed and demands are created instead
			// of enabling tenants.
			if (tenantObjIds.Length != 0)
			{
				MultiTenancyManager.Instance.EnableTenants(new MultiTenancyInfo(tenantObjIds));
				return;
			}
			
			MultiTenancyManager.Instance.RemoveInvalidDemands();
			MultiTenancyManager.Instance.CreateDemands();
		}

		protected virtual UpdateQueryCommand CreateStateAndCountsUpdateQuery(Guid processId)
		{
			// Resets matched demands to Checking with reason WaitingReactivation and makes every
			// required license missing: a demand with Count 5 ends with MissingLicensesCount 5 and
			// AssignedLicensesCount 0.
			var result = new UpdateQueryCommand(
				DataSchemaHelper.LCMLicenseDemandClassStateId,
				$"{SPSLCMLicenseDemandClassStateID.ClassColState}, {SPSLCMLicenseDemandClassStateID.ClassColReason}, {SPSLCMLicenseDemandClassStateID.ClassColMissingLicensesCount}, {SPSLCMLicenseDemandClassStateID.ClassColAssignedLicensesCount}",
				$" {eLCMLicenseDemandClassStates.Checking} AS State, " +
				$" {eLCMLicenseDemandClassReasons.WaitingReactivation} AS Reason, " +
				$" T({SPSLCMLicenseDemandClassBaseID.__ClassLogicalName}).[Count] AS MissingLicensesCount, " +
				" 0 AS AssignedLicensesCount",
				$"SourceProcess = '{processId}' AND State IN ({eLCMLicenseDemandClassStates.Checking}, 104)");
			return result;
		}

		protected abstract UpdateQueryCommand CreateOwnershipUpdateQuery(Guid processId);

		protected abstract Guid[] GetDemandTargetTenants(Guid processId);
	}
}
