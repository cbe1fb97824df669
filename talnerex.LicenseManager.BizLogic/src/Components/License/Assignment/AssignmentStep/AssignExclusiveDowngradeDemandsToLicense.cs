/*
 * Defines the assignment step for demands with Exclusive usage and the AlternativeLicense type,
 * with the assignment itself done by AssignmentLicenseManager. This gives the longest handler list
 * among these steps. It holds five handlers keyed to the Exclusive/AlternativeLicense pair, and a
 * sixth ChangeLicenseModel handler is appended when automatic license model changes are enabled in
 * the global configuration.
 */
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	class AssignExclusiveDowngradeDemandsToLicense: LicenseAssignmentStep
	{
		protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
		{
			// Forwards the callee's result; assignedCount is shared by reference so the running
			// total stays with the caller.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, ref assignedCount);
		}

		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			// The second pairs cover LicenseProvider and Direct, each with both assignment types,
			// plus LeastDifferenceOfVersion with AlternativeLicense.
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> result = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
			{
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, LicenseUsage.Direct, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, LicenseUsage.Direct, AssignmentType.DefaultLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, LicenseUsage.LeastDifferenceOfVersion, AssignmentType.AlternativeLicense)
			};

			// The setting is read on every call, so toggling it affects the next list built.
			if(global::talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				result.Add(new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.AlternativeLicense, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return result;
		}
	}
}
