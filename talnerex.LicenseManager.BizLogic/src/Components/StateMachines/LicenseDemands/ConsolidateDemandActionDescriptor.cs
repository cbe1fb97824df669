/*
 * Tries a fixed sequence of consolidation checks on a demand and stops at the first one that
 * succeeds. A successful check moves the demand to DemandConsolidated with a reason that matches
 * that check. If no check succeeds, the demand becomes LicenseRequired with reason
 * LicenseDetectionInactive. The whole sequence runs under one static lock, so demands are
 * consolidated one at a time across all instances. The consumer check additionally queues a work
 * item to the process manager after setting the state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands
{
	[ExcludeFromCodeCoverage]
	public class ConsolidateDemandActionDescriptor : ObjectStateActionDescriptor<LicenseDemandState, LicenseDemandStateReason>
	{
		/// <summary>
		/// Static, so the lock is shared by every instance of this descriptor.
		/// </summary>
		private static readonly object _sync = new object();
		/// <summary>
		/// Creates an instance of a ConsolidateDemandActionDescriptor class.
		/// </summary>
		public ConsolidateDemandActionDescriptor()
			: base(StateManager.Instance)
		{
		}

		protected override void Run(ActivateStateEventArgs<LicenseDemandState, LicenseDemandStateReason> e)
		{
			var context = e.Context.ProcessContext;
			// Holding the lock across all checks keeps each demand's check-and-set sequence from
			// interleaving with another demand's.
			lock (_sync)
			{
				// Order decides the reason: a demand that matches several checks gets the reason
				// of the earliest one, so reordering these calls changes the recorded results.
				if (ConsolidateBySuiteForDifferentTarget(context, e.Object.ObjectId))
				{
					return;
				}
				if (ConsolidateByConsumer(context, e.Object.ObjectId))
				{
					return;
				}
				//Suite, same target
				if (ConsolidateBySuiteForSameTarget(context, e.Object.ObjectId))
				{
					return;
				}
				//not used, irrelevant
				if (ConsolidateAsNotRelevant(context, e.Object.ObjectId))
				{
					return;
				}
				//Second & beyond copies
				if (ConsolidateAsSecondCopy(context, e.Object.ObjectId))
				{
					return;
				}
				//AD Group Hosting
				if (ConsolidateByAdGroupHosting(context, e.Object.ObjectId))
				{
					return;
				}
				//Downgrades
				if (ConsolidateByDowngrades(context, e.Object.ObjectId))
				{
					return;
				}

				// Reached only when every check above returned false.
				SetState(context, LicenseDemandState.LicenseRequired, LicenseDemandStateReason.LicenseDetectionInactive);
			}
		}

		/// <summary>
		/// Each Consolidate helper returns true only after it has set the consolidated state, which
		/// is what ends Run early.
		/// </summary>
		private bool ConsolidateBySuiteForDifferentTarget(ProcessContext context, Guid objectId)
		{
			var result = new DifferentTargetSuiteConsolidator().ConsolidateDemandForSoftwareSuites(objectId);
			if (!result)
				return false;

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsIncludedInSoftwareSuite);
			return true;
		}

		/// <summary>
		/// Uses the same state reason as the different-target suite check, so the recorded reason
		/// does not tell the two suite cases apart.
		/// </summary>
		private bool ConsolidateBySuiteForSameTarget(ProcessContext context, Guid objectId)
		{
			var result = new SameTargetSuiteConsolidator().ConsolidateDemandForSoftwareSuites(objectId);
			if (!result)
				return false;

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsIncludedInSoftwareSuite);
			return true;
		}

		private bool ConsolidateByConsumer(ProcessContext context, Guid objectId)
		{
			var result = ConsumerConsolidator.NeedConsolidation(objectId);
			if (!result)
				return false;

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsConsumedByOtherDemand);

			// Queues a Create action for this demand's object id, filtered as a license demand,
			// after the state has been set.
			BizLogicProcessManager.Instance.Queue.Add(
				new DeviceBaseDemandsManagerWorkItem(
					new InventoryEventArgs(
						FragmentIdType.ObjectId, new[] {objectId}, InventoryFilterType.LicenseDemand),
					DemandAction.Create));

			return true;
		}

		private bool ConsolidateAsNotRelevant(ProcessContext context, Guid objectId)
		{
			var result = IrrelevantConsolidator.NeedConsolidation(objectId);
			if (!result)
				return false;

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsNotRelevant);

			return true;
		}

		private bool ConsolidateAsSecondCopy(ProcessContext context, Guid objectId)
		{
			// Only the boolean result is used here; SetState follows only when it is true.
			var result = SecondCopyConsolidator.TryConsolidate(objectId);
			if (!result)
			{
				return false;
			}

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsSecondCopy);
			return true;
		}

		private bool ConsolidateByAdGroupHosting(ProcessContext context, Guid objectId)
		{
			// The AD group hosting check and the downgrade check below both go through
			// DemandConsolidationManager rather than a dedicated consolidator class.
			var result = DemandConsolidationManager.ConsolidateDemandForADGroupHosting(objectId);
			if (!result)
				return false;

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsAdGroupHostingDevices);
			return true;
		}

		private bool ConsolidateByDowngrades(ProcessContext context, Guid objectId)
		{
			var result = DemandConsolidationManager.ConsolidateDemandByDowngrades(objectId);
			if (!result)
				return false;

			SetState(context, LicenseDemandState.DemandConsolidated, LicenseDemandStateReason.LicenseConsolidatedAsDowngradeVersion);
			return true;
		}

	}
}
