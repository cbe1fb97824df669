/*
 * Runs license assignment for one demand, then compares the demand's required count with the
 * summed count already assigned to choose its next state. Both counts are read only after
 * assignment has run, so they include what it just assigned. A fully covered demand moves to
 * DemandValid through SetState. Any shortfall is recorded as LicenseRequired through the demand
 * manager, with a reason that depends on whether part of the count or none of it was assigned.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands
{
	[ExcludeFromCodeCoverage]
	public class AssignLicensesActionDescriptor : ObjectStateActionDescriptor<LicenseDemandState, LicenseDemandStateReason>
	{
		/// <summary>
		/// Creates an instance of a AssignLicensesActionDescriptor class.
		/// </summary>
		public AssignLicensesActionDescriptor()
			: base(StateManager.Instance)
		{
		}

		protected override void Run(ActivateStateEventArgs<LicenseDemandState, LicenseDemandStateReason> e)
		{
			var context = e.Context.ProcessContext;
			var demandObjId = e.Object.ObjectId;
			AssignmentLicenseDemandManager.Instance.AssignLicenses(context, demandObjId);
			SetDemandState(context, demandObjId);
		}

		private void SetDemandState(ProcessContext context, Guid demandObjId)
		{
			var demandCount = GetDemandCount(demandObjId);
			var assignedDemandCount = GetAssignedDemandCount(demandObjId);
			// For example, 5 required and 5 assigned gives 0, which is valid; 7 assigned gives -2,
			// which is also treated as valid.
			var notAssignedDemandCount = demandCount - assignedDemandCount;
			if (notAssignedDemandCount <= 0)
			{
				SetState(context, LicenseDemandState.DemandValid, LicenseDemandStateReason.LicenseDemandValid);
				return;
			}
			// Only a positive shortfall reaches this point.
			UpdateDemandLicenseRequiredReason(demandObjId, demandCount, notAssignedDemandCount);
		}

		private void UpdateDemandLicenseRequiredReason(Guid demandObjId, int demandCount, int notAssignedDemandCount)
		{
			// For example, 5 required and 3 unassigned differ, so the first reason applies (some
			// were assigned); 5 unassigned equals 5 required, so the second applies (none were
			// assigned).
			var reason = demandCount != notAssignedDemandCount
				? LicenseDemandStateReason.LicenseDetectionEldirEldirComboAndInstallablesNotDeleted
				: LicenseDemandStateReason.LicenseDetectionEldirEldirComboOrInstallablesDeleted;
			// This path sets state through LicenseDemandManager by object id rather than through
			// SetState.
			LicenseDemandManager.Instance.SetDemandStateReason(demandObjId, LicenseDemandState.LicenseRequired, reason);
		}

		private static int GetDemandCount(Guid demandObjId)
		{
			// A missing or unparsable count becomes 0, which makes the demand count as covered.
			return ConvertHelper.ParseInt(ObjectReader.GetValue(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId,
																"RelatedLCMLicenseDemandClassBase.[Count]"), 0);
		}

		private static int GetAssignedDemandCount(Guid demandObjId)
		{
			// The nested ISNULLs yield 0 when no assignment rows exist or when their counts are
			// null.
			return (int)DataLayerHelper.GetValue(
				"LCMLicenseDemandClassLicenseAssignment",
				"ISNULL(SUM(ISNULL([Count], 0)), 0) as Assigned",
				$"[Expression-ObjectID] = '{demandObjId}'");
		}
	}
}
