/*
 * Builds an assignment step for OEM demands with the alternative assignment type, together with
 * the unassignment handlers the base step uses. The handlers pair OEM/alternative with
 * LicenseProvider, Direct and Exclusive in both types and with LeastDifferenceOfVersion in
 * alternative form. A ChangeLicenseModel handler is added when automatic license model change is
 * configured. Assignment goes through the shared AssignmentLicenseManager, which returns the
 * result and advances the ref counter.
 */
using System;
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;
using DMLicense = talnerex.LicenseManager.BizLogic.Components.License;


namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	/// <summary>
	/// Assigns demands with usage 'OEM' but only with alternative preference for a license.
	/// 
	/// If there are some licenses with previously lower level priority that could not be assigned with their preferences, this step
	/// will unassign them first.
	/// 
	/// e.g. appropriate license that could not be assigned with preference 'alternative'
	/// 
	/// </summary>
	public class AssignOemDowngradeDemandsToLicense : LicenseAssignmentStep
	{
		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			// This list differs from the default OEM step only in its last fixed entry, where
			// LeastDifferenceOfVersion with the alternative type replaces OEM with the alternative
			// type.
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> unassignments = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
				{
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense),					
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.Direct, AssignmentType.AlternativeLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.Direct, AssignmentType.DefaultLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.Exclusive, AssignmentType.AlternativeLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.Exclusive, AssignmentType.DefaultLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.LeastDifferenceOfVersion, AssignmentType.AlternativeLicense)
				};

			// Evaluated on every call; with the flag set, the list grows from seven to eight
			// handlers, and the ChangeLicenseModel handler comes last.
			if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				unassignments.Add(new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, DMLicense.LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return unassignments;
		}

		protected override Int32 AssignDemands(LicenseAssignmentInfo license, ref Int32 assignedCount, ProcessContext ctx)
		{
			// Only the assignment type distinguishes this call from the default OEM step.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense, ref assignedCount);
		}
	}
}
