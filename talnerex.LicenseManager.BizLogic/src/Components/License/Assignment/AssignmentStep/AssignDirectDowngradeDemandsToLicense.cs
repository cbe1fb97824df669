/*
 * Defines the assignment step for demands with Direct usage and the AlternativeLicense type, with
 * the assignment itself delegated to AssignmentLicenseManager. It also supplies three unassignment
 * handlers keyed to that same pair, plus a ChangeLicenseModel handler when the global
 * configuration enables automatic license model changes.
 */
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	class AssignDirectDowngradeDemandsToLicense: LicenseAssignmentStep
	{
		protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
		{
			// The callee's result is passed straight back; assignedCount is shared by reference
			// with the caller.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, LicenseUsage.Direct, AssignmentType.AlternativeLicense, ref assignedCount);
		}

		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			// All three handlers share the Direct/AlternativeLicense pair first; this list differs
			// from the default Direct step in using LeastDifferenceOfVersion.
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> result = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
			{
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.AlternativeLicense, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.AlternativeLicense, LicenseUsage.NearestLicensePool, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.AlternativeLicense, LicenseUsage.LeastDifferenceOfVersion, AssignmentType.AlternativeLicense)
			};

			// When the flag is set, the ChangeLicenseModel handler is appended after the fixed
			// entries.
			if(global::talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				result.Add(new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.AlternativeLicense, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return result;
		}
	}
}
