/*
 * Revalidates a license together with the licenses linked to it through base and update chains. It
 * then writes new states and removes assignments for the related licenses whose validation result
 * changed. Validation runs under a static lock, while the state writes and assignment removal run
 * after the lock is released. A LicenseValidationContext built from the root id holds the license
 * descriptors. RecalculateLicense and RevalidateUpdateChain call each other, marking descriptors
 * with RemoveAssignments and TargetState for the later steps to act on.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses
{
	[ExcludeFromCodeCoverage]
	public class ValidateLicenseActionDescriptor :
		ObjectStateActionDescriptor<LicenseState, LicenseStateReason>
	{
		/// <summary>
		/// Creates an instance of a ValidateLicenseActionDescriptor class.
		/// </summary>
		public ValidateLicenseActionDescriptor()
			: base(StateManager.Instance)
		{
		}

		private IBizlogicProcessManager _processManager;
		/// <summary>
		/// Falls back to the BizLogicProcessManager singleton until a value is set; the property is
		/// virtual and settable so another manager can be supplied.
		/// </summary>
		public virtual IBizlogicProcessManager ProcessManager
		{
			get => _processManager ?? BizLogicProcessManager.Instance;
			set => _processManager = value;
		}

		protected override void Run(ActivateStateEventArgs<LicenseState, LicenseStateReason> e)
		{
			try
			{
				RunValidation(e.Context.ProcessContext, e.Object.ObjectId);
			}
			catch (Exception)
			{
				// On any failure, the root's validation result is cleared and the license is
				// returned to the state and reason carried by the event; the exception is then
				// rethrown.
				License.LicenseManager.Instance.ResetLicenseValidationResult(e.Object.ObjectId);
				StateManager.Instance.InitState(SpsAssetTypeLicense, ObjectId, e.State, e.Reason);
				throw;
			}
		}

		private void RunValidation(ProcessContext context, Guid rootLicenseObjId)
		{
			// The order is: revalidate everything, then write states from the collected results,
			// then remove assignments; the later steps read the flags set during revalidation.
			RevalidateLicenseAndRelatedLicenses(rootLicenseObjId, out var validationStatus,
												out var validationContext);
			UpdateLicenseAndRelatedLicensesStates(context, rootLicenseObjId, validationStatus, validationContext);
			RemoveLicenseAssignmentsForRelatedLicenses(validationContext, rootLicenseObjId);
		}

		private void UpdateLicenseAndRelatedLicensesStates(ProcessContext context, Guid rootLicenseObjId,
			LicenseValidationStatus validationStatus, LicenseValidationContext validationContext)
		{
			// A null result, which comes from an unmapped validation result, leaves the root state
			// unchanged.
			var rootLicenseState = GetLicenseState(rootLicenseObjId, validationStatus);
			if (rootLicenseState != null)
			{
				SetState(context, rootLicenseState.State, rootLicenseState.Reason);
			}
			foreach (var licenseDescriptor in validationContext.GetObjects())
			{
				if (licenseDescriptor.LicenseObjId == rootLicenseObjId)
				{
					continue;
				}
				// In this code, TargetState is set only by RevalidateUpdateChain when a license's
				// result changed. Related licenses whose result did not change keep their state.
				if (licenseDescriptor.TargetState != null)
				{
					InitRelatedLicenseState(context, SpsAssetTypeLicense,
											licenseDescriptor.LicenseObjId,
											licenseDescriptor.TargetState.State,
											licenseDescriptor.TargetState.Reason);
				}
			}
		}

		private void RevalidateLicenseAndRelatedLicenses(Guid rootLicenseObjId, out LicenseValidationStatus validationStatus,
			out LicenseValidationContext validationContext)
		{
			// Static lock: only one license validation runs at a time across all instances.
			lock (ValidationLock)
			{
				validationContext = new LicenseValidationContext(rootLicenseObjId);
				// The root's stored result is cleared before its base licenses are recalculated,
				// and the root is validated only after them.
				License.LicenseManager.Instance.ResetLicenseValidationResult(validationContext.RootLicense.LicenseObjId);
				foreach (var license in validationContext.RootLicense.BaseLicenses)
				{
					RecalculateLicense(license);
				}
				License.LicenseManager.Instance.Validate(validationContext.RootLicense.LicenseObjId, out validationStatus);
				LogHelper.WriteLog($"Validate root license: {validationContext.RootLicense.LicenseObjId}, state: {validationStatus}",
					LogType.DEBUG);
				RevalidateUpdateChain(validationContext.RootLicense, false);
				// The status from the first Validate call is only logged; this second one, taken
				// after the update chain has been walked, is the one passed back.
				License.LicenseManager.Instance.Validate(validationContext.RootLicense.LicenseObjId, out validationStatus);
				// When the root's validation was skipped, its base licenses are recalculated once
				// more, now against the root's latest result.
				if (validationStatus.ValidationResult == LicenseValidationResult.ValidationSkipped)
				{
					foreach (var license in validationContext.RootLicense.BaseLicenses)
					{
						RecalculateLicense(license);
					}
				}
			}
		}

		private void RemoveLicenseAssignmentsForRelatedLicenses(LicenseValidationContext validationContext, Guid rootLicenseObjId)
		{
			// The root is excluded because its own assignments are not removed here.
			var licenseObjIdList = validationContext.GetObjects()
				.Where(x => x.LicenseObjId != rootLicenseObjId && x.RemoveAssignments)
				.Select(x => x.LicenseObjId).ToList();
			if (!licenseObjIdList.Any())
			{
				return;
			}
			//create process to change demand because after license deactivation process trigger will be launched
			var newProcessId = ProcessSessionManager.RegisterProcess();
			// The finally block unregisters the process even if the removal throws.
			try
			{
				UnAssignmentLicenseManager.Instance.RemoveAllAssignments(newProcessId, licenseObjIdList).Execute();
			}
			finally
			{
				ProcessSessionManager.UnregisterProcess(newProcessId);
			}
			// Activation happens after unregistering and uses the new process id. It is reached
			// only when the removal succeeded.
			ProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(newProcessId),
													   new DemandActivationDescriptor(newProcessId));
		}

		/// <summary>
		/// Recursion follows the update licenses, and forceValidation applies only to the direct
		/// children: deeper calls pass false. The Validated flag then skips licenses that were
		/// already visited.
		/// </summary>
		private void RevalidateUpdateChain(LicenseDescriptor license, bool forceValidation)
		{
			foreach (var updateLicense in license.UpdateLicenses)
			{
				if (updateLicense.Validated && !forceValidation)
				{
					continue;
				}
				//because of parent/child licenses, reset parent license validation result
				var oldValidationStatus = License.LicenseManager.Instance.ResetLicenseValidationResult(updateLicense.LicenseObjId);
				LogHelper.WriteLog($"Validate related license: {updateLicense.LicenseObjId}, state: {oldValidationStatus}", LogType.DEBUG);
				License.LicenseManager.Instance.Validate(updateLicense.LicenseObjId, out var validationStatus);
				
				updateLicense.Validated = true;
				// A nonzero CompareTo means the result changed. For example, a license that was
				// Valid and is now Invalid is marked for assignment removal and gets a target
				// state.
				var resetLicense = oldValidationStatus.CompareTo(validationStatus) != 0;
				if (resetLicense)
				{
					updateLicense.RemoveAssignments = true;
					updateLicense.TargetState = GetLicenseState(updateLicense.LicenseObjId, validationStatus);
				}
				LogHelper.WriteLog($"Validate update license chain: {updateLicense.LicenseObjId}, state: {validationStatus}, reset: {resetLicense}", LogType.DEBUG);
				RevalidateUpdateChain(updateLicense, false);
			}
			// Base licenses of every visited license are recalculated, which can start a forced
			// walk of their own update chains.
			foreach (var baseLicense in license.BaseLicenses)
			{
				RecalculateLicense(baseLicense);
			}
		}

		/// <summary>
		/// An unchanged result ends the recursion here. A changed result marks assignments for
		/// removal and forces revalidation of this license's update chain, but sets no TargetState.
		/// </summary>
		private void RecalculateLicense(LicenseDescriptor license)
		{
			var oldValidationStatus = License.LicenseManager.Instance.ResetLicenseValidationResult(license.LicenseObjId);
			LogHelper.WriteLog($"Recalculate license: {license.LicenseObjId}, state: {oldValidationStatus}",
				LogType.DEBUG);
			License.LicenseManager.Instance.Validate(license.LicenseObjId, out var validationStatus);
			var resetLicense = oldValidationStatus.CompareTo(validationStatus) != 0;
			LogHelper.WriteLog($"Validate base license chain: {license.LicenseObjId}, state: {validationStatus}, reset: {resetLicense}",
				LogType.DEBUG);
			if (!resetLicense)
			{
				return;
			}
			license.RemoveAssignments = true;
			//validate update licenses if license chain is reset
			RevalidateUpdateChain(license, true);
		}

		/// <summary>
		/// Maps a validation status to a state and reason. Any result other than these four returns
		/// null.
		/// </summary>
		private LicenseStateDescriptor GetLicenseState(Guid licenseObjId, LicenseValidationStatus validationStatus)
		{
			var validationResult = validationStatus.ValidationResult;
			var validationDetails = validationStatus.ValidationDetails;
			if (validationResult == LicenseValidationResult.Valid)
			{
				return new LicenseStateDescriptor(LicenseState.Valid, LicenseStateReason.LicenseValid);
			}
			if (validationResult == LicenseValidationResult.ValidationUnavailable)
			{
				var reason = GetUnavailableResultReason(licenseObjId);
				return new LicenseStateDescriptor(LicenseState.ValidationUnavailable, reason);
			}
			if (validationResult == LicenseValidationResult.ValidationSkipped)
			{
				return new LicenseStateDescriptor(LicenseState.ValidationSkipped, LicenseStateReason.LicenseRecursiveValidation);
			}
			if (validationResult == LicenseValidationResult.Invalid)
			{
				var reason = GetInvalidResultReason(validationDetails);
				return new LicenseStateDescriptor(LicenseState.Invalid, reason);
			}
			return null;
		}

		private LicenseStateReason GetUnavailableResultReason(Guid licenseObjId)
		{
			// A missing or unparsable value becomes Unknown, which falls to the default reason.
			var availability =
				(LicenseAvailabilityState)ConvertHelper.ParseInt(
					ObjectReader.GetValue(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId,
										  "RelatedSPSAssetClassLicense.Availability"),
					(int)LicenseAvailabilityState.Unknown);
			switch (availability)
			{
				case LicenseAvailabilityState.NegotiationPeriod:
					return LicenseStateReason.SoftwareAssetClassLicenseImport_SoftwareAssetClassLicenseIsInNegotiation;
				case LicenseAvailabilityState.Expired:
					return LicenseStateReason.SoftwareAssetClassLicenseImport_SoftwareAssetClassLicenseIsNotUsable;
				default:
					return LicenseStateReason.LicenseDataUnavailable;
			}
		}

		private LicenseStateReason GetInvalidResultReason(LicenseValidationDetails validationDetails)
		{
			// A flag test: details containing RequirementsNotMet together with other bits still
			// give LicenseRequirementsNotMet. Details without that flag give LicenseDataError.
			if ((validationDetails & LicenseValidationDetails.RequirementsNotMet) > 0)
			{
				return LicenseStateReason.LicenseRequirementsNotMet;
			}
			return LicenseStateReason.LicenseDataError;
		}

		/// <summary>
		/// Virtual so the related-state write can be overridden. Unlike SetState, which the root
		/// uses, it targets an explicit object id.
		/// </summary>
		protected virtual void InitRelatedLicenseState(ProcessContext context, Guid typeId, Guid objectId,
			LicenseState newState, LicenseStateReason reason)
		{
			StateManager.Instance.InitState(context, SpsAssetTypeLicense, objectId, newState, reason);
		}

		/// <summary>
		/// Shared by all instances, so concurrent Run calls serialize their validation.
		/// </summary>
		private static readonly object ValidationLock = new object();
		/// <summary>
		/// Resolved by name once, when the class is initialized.
		/// </summary>
		private static readonly Guid SpsAssetTypeLicense = SPSDataEngineSchemaReader.TypeGetIDFromName("SpsAssetTypeLicense");
	}
}
