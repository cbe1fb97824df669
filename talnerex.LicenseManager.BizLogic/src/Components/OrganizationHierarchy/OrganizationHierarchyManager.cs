/*
 * Keeps license demands in step with moves in the org unit and location hierarchies by comparing
 * each node's current parent with a stored OriginalParent snapshot. Each tracking run has three
 * steps: seed a snapshot for nodes lacking one, process nodes whose parent now differs from the
 * snapshot, then copy the current parent into the snapshot. Processing tags affected rows with
 * process IDs registered for the run, resets the tagged demands and their assignments, and
 * activates license and demand recalculation under the last ID. The snapshot update must come
 * last, because it erases the differences that processing looks for.
 */
using Valnonex.WorkProcess.Core.Components;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.LicenseManager.BizLogic.Components.OrganizationHierarchy
{
	public class OrganizationHierarchyManager : IOrganizationHierarchyManager
	{
		private IBizlogicProcessManager _processManager;

		protected OrganizationHierarchyManager()
		{
		}

		/// <summary>
		/// Shared instance held by the nested provider class; the constructor is protected, so
		/// subclasses can override the virtual steps.
		/// </summary>
		public static OrganizationHierarchyManager Instance { get { return SingletoneProvider._instance; } }

		public void TrackOrgUnitsChanges()
		{
	  InitNewOrgUnits();
			// Runs after seeding, so units without a snapshot get one first, and before
			// UpdateChangedOrgUnits, which would clear the parent differences this step detects.
			ProcessChangedOrgUnits();
			//	
			//Assign new primary org originalOrg = OU
			//
			UpdateChangedOrgUnits();
		}

		public void TrackLocationsChanges()
		{
	  InitNewdLocations();
			ProcessChangedLocations();
			UpdateChangeddLocations();
		}

		public virtual IBizlogicProcessManager ProcessManager
		{
			// Falls back to the shared BizLogicProcessManager whenever no manager is set, so
			// assigning null restores the default.
			get { return this._processManager ?? BizLogicProcessManager.Instance; }
			set { this._processManager = value; }
		}

		protected virtual void InitNewOrgUnits()
		{
			// Seeds OriginalParent with the current OU for every org unit lacking one; the global
			// org unit is excluded by ID.
			var q = new UpdateQueryCommand(DataSchemaHelper.SPSOrgUnitClassBaseId, "OriginalParent",
				   "T(SpsCommonClassBase).OU as OriginalParent",
				   $"OriginalParent is null and ID <> '{LicenseTransfer.GlobalOrgUnitID}'");
			q.Execute();
		}
		protected virtual void ProcessChangedOrgUnits()
		{
			// demandProcessId0 tags moved demands, demandProcessId1 carries reset demands into
			// recalculation, and the third ID tags computers whose inventory is reset.
			var demandProcessId0 = ProcessSessionManager.RegisterProcess();
			var demandProcessId1 = ProcessSessionManager.RegisterProcess();
			var resetInventoryprocessProcessId = ProcessSessionManager.RegisterProcess();
			// Nested tenancy stays disabled while processing runs; the returned tenant IDs are
			// passed on so re-enabling skips them.
			var disabledTenants = MultiTenancyRecoveryManager.Instance.DisableNestedTenancy();
			try
			{
				var markInventoryToReset = MarkInventoryToReset(resetInventoryprocessProcessId);
				var resetInventory = ResetInventory(resetInventoryprocessProcessId);	
				// Marking and reset are chained into one command, so the reset of reported
				// applications applies to the computers just tagged with the inventory process ID.
				markInventoryToReset.Add(resetInventory);
				markInventoryToReset.Execute();

				// Removing demands for the tagged computers comes before relocation, and
				// RelocateDemands also skips demands whose target carries the inventory process
				// ID.
				RemoveDemandsForInventory(resetInventoryprocessProcessId);
				ReEnableTenancyForChangedHierarchy(disabledTenants);

				RelocateDemands(resetInventoryprocessProcessId, demandProcessId0, demandProcessId1);
			}
			catch
			{
				// Only demandProcessId1 is released on failure; on success it stays registered
				// because the activation after this block runs under it.
				ProcessSessionManager.UnregisterProcess(demandProcessId1);
				throw;
			}
			finally
			{
				ProcessSessionManager.UnregisterProcess(resetInventoryprocessProcessId);
				ProcessSessionManager.UnregisterProcess(demandProcessId0);
			}
			//As for now assignments for demands created on the demand process are removed just before its render.
			//Thus we can safely activate them here to render under process2 id. This would do clear and render at the same time. 
			ProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(demandProcessId1),
													   new DemandActivationDescriptor(demandProcessId1)); 
		}

		private void ReEnableTenancyForChangedHierarchy(IEnumerable<Guid> disabledTenants)
		{
			// MoveNext on a fresh enumerator checks for at least one ID; with none, no exclusion
			// clause is appended.
			var additionalCond = disabledTenants.GetEnumerator().MoveNext()
				? DataLayerHelper.BuildInCondition("And [Expression-ObjectId] Not ", disabledTenants)
				: String.Empty;

			// Selects tenant org units found by walking the OU chain of any org unit whose OU
			// differs from its OriginalParent.
			var objs = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSOrgUnitClassBaseId, "[Expression-ObjectId] as ObjId",
				$@"IsTenant = 1 {additionalCond}
And Exists(Subquery(SpsCommonClassBase as b,b.Id, b.TypeId = '{DataSchemaHelper.SPSOrgUnitTypeId}'
	And b.=OU is not null And b.=OU <> b.T(SpsOrgUnitClassBase).=OriginalParent 
	And  b.=Recursive(OU).ID = base.Id))");
			var tenants = new List<Guid>();
			foreach (DataRow row in objs.Rows)
			{
				tenants.Add((Guid)row["ObjId"]);
			}
			
			MultiTenancyManager.Instance.EnableTenants(new MultiTenancyInfo(tenants.ToArray()));
		}

		private static void RelocateDemands(Guid resetInventoryprocessProcessId, Guid processId0, Guid processId1)
		{
			// Stamps processId0 on demands whose OU lies under a moved org unit through the
			// recursive OUFor relation, skipping demands whose target was tagged by the inventory
			// reset.
			var tagMovedDemandsCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
				"SourceProcess",
				$"'{processId0}' AS SourceProcess",
				$@"T(LCMLicenseDemandClassBase).Target.T(SpsCommonClassBase)[SourceProcess is null OR SourceProcess <> '{resetInventoryprocessProcessId}']
						And Exists(Subquery(SpsOrgUnitClassBase as o,o.Id, o.T(SpsCommonClassBase).=OU <> o.=OriginalParent 
							And  o.=Recursive(OUFor).T(SpsOrgUnitClassBase).ID = base.T(SpsCommonClassBase).OU))"
				);
			// Of the stamped demands, only Changed ones or incomplete ones with the two listed
			// reasons are reset and moved to processId1, with the missing count set to the full
			// demand Count; for example, a Changed demand with Count 5 ends with 5 missing and 0
			// assigned.
			var resetTaggedDemandsCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
				"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
				$@"{DemandState.IncompleteCalculated} AS State, {DemandReason.IncompleteByDemandCalculator} AS Reason, '{processId1}' AS SourceProcess, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount", 
				$@"SourceProcess = '{processId0}' AND ( (State = {DemandState.IncompleteCalculated} AND Reason IN ({DemandReason.NOInClassificationForCancel}, {DemandReason.IncompleteByLicenseCalculated}) ) OR State = {DemandState.Changed} )");
			tagMovedDemandsCommand.Add(resetTaggedDemandsCommand);
			// Assignment removal for processId1 comes last, so it covers the demands just moved to
			// that process; all three updates run as one command.
			tagMovedDemandsCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId1));
			DataLayerHelper.ExecuteCommand(tagMovedDemandsCommand);
		}

		private static void RemoveDemandsForInventory(Guid resetInventoryprocessProcessId)
		{
			LicenseDemandManager.Instance.RemoveDemands($"Target.T(SpsCommonClassBase).SourceProcess = '{resetInventoryprocessProcessId}'");
		}

		private static UpdateQueryCommand ResetInventory(Guid resetInventoryProcessId)
		{
			// Replaces each tagged inventory record's reported application with that application's
			// global application.
			return new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSInventoryClassApplication"),
				"ReportedApplication",
				"ReportedApplication.GlobalApp as ReportedApplication",
				$"T(SpsCommonClassBase).SourceProcess = '{resetInventoryProcessId}'");
		}

		private static UpdateQueryCommand MarkInventoryToReset(Guid resetInventoryProcessId)
		{
			// Tags computers that report an application with a global app and that are targets of
			// a demand under a moved org unit, where the moved unit's OU ancestry differs from the
			// OU of the demand's software.
			return new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
   "SourceProcess", $"'{resetInventoryProcessId}' AS SourceProcess",
				$@"TypeId = '{DataSchemaHelper.SPSComputerTypeId}'
And T(SPSInventoryClassApplication).ReportedApplication.globalApp is not null
And Exists(Subquery(LcmLicenseDemandClassBase as d, d.id, d.Target.=ID = base.T(LCMDemandEntityClassBase).=Id 
	AND Exists(Subquery(SpsOrgUnitClassBase as o,o.Id, o.T(SpsCommonClassBase).=OU <> o.=OriginalParent 
		And o.=Recursive(OUFor).T(SpsOrgUnitClassBase).ID = d.T(SpsCommonClassBase).OU
		And o.T(SpsCommonClassBase).=Recursive(OU).ID <> d.Software.T(SpsCommonClassBase).OU))))");
		}

		protected virtual void UpdateChangedOrgUnits()
		{
			// Commits the move by copying the current OU into OriginalParent; rows without a
			// snapshot are left to InitNewOrgUnits.
			var q = new UpdateQueryCommand(DataSchemaHelper.SPSOrgUnitClassBaseId, "OriginalParent",
				   $"T(SpsCommonClassBase).OU as OriginalParent",
				   "T(SpsCommonClassBase).OU <> OriginalParent And OriginalParent is not null");
			q.Execute();
		}

		protected virtual void InitNewdLocations()
		{
			// Seeds OriginalParent with the current Location for every location lacking one,
			// excluding the global location by ID.
			var q = new UpdateQueryCommand(DataSchemaHelper.SPSLocationClassBaseId, "OriginalParent",
				   "T(SpsCommonClassBase).Location as OriginalParent",
				   $"OriginalParent is null and ID <> '{LicenseTransfer.GlobalLocationID}'");
			q.Execute();

		}

		protected virtual void ProcessChangedLocations()
		{
			// processId tags demands under moved locations; processId1 receives the reset demands
			// and stays registered for the activation that follows unless an exception is thrown.
			var processId = ProcessSessionManager.RegisterProcess();
			var processId1 = ProcessSessionManager.RegisterProcess();

			try
			{
				// Unlike the org unit path, this resets no inventory and does not touch tenancy;
				// demands are tagged only by location ancestry through LocationFor.
				var resetDemands =
					new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess", $"'{processId}' AS SourceProcess",
						"Exists(Subquery(SpsLocationClassBase as l,l.Id, l.T(SPSCommonClassBase).=Location <> l.=OriginalParent \r\n" +
						"\t\t\t\t\t\t\t\t\tAnd  l.=Recursive(LocationFor).T(SpsLocationClassBase).ID = base.T(SPSCommonClassBase).Location))"
						);

				var resetTaggedDemandsCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
									"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
									$@"{DemandState.IncompleteCalculated} AS State, {DemandReason.IncompleteByDemandCalculator} AS Reason, '{processId1}' AS SourceProcess, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount",
									$@"SourceProcess = '{processId}' AND ( (State = {DemandState.IncompleteCalculated} AND Reason IN ({DemandReason.NOInClassificationForCancel}, {DemandReason.IncompleteByLicenseCalculated}) ) OR State = {DemandState.Changed} )");
				resetDemands.Add(resetTaggedDemandsCommand);
				resetDemands.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId1));
				DataLayerHelper.ExecuteCommand(resetDemands);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId1);
				throw;
			}
			finally
			{
				ProcessSessionManager.UnregisterProcess(processId);
			}
			//As for now assignments for demands created on the demand process are removed just before its render.
			//Thus we can safely activate them here to render under process2 id. This would do clear and render at the same time.
			ProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId1),
													   new DemandActivationDescriptor(processId1)); 
		}
		protected virtual void UpdateChangeddLocations()
		{
			// Copies the current Location into OriginalParent for moved locations, so the next run
			// sees no change for them.
			var q = new UpdateQueryCommand(DataSchemaHelper.SPSLocationClassBaseId, "OriginalParent",
				   $"T(SpsCommonClassBase).Location as OriginalParent",
				   "T(SpsCommonClassBase).Location <> OriginalParent And OriginalParent is not null");
			q.Execute();
		}
		private static class SingletoneProvider
		{
			internal static readonly OrganizationHierarchyManager _instance = new OrganizationHierarchyManager();
		}
	}
}
