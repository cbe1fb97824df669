/*
 * Defines the assignment step for demands with Exclusive usage and the DefaultLicense type,
 * passing the work to the AssignmentLicenseManager singleton. It also builds four unassignment
 * handlers that each begin with the Exclusive/DefaultLicense pair. A fifth handler, for
 * ChangeLicenseModel, is added only when the global configuration enables automatic license model
 * changes.
 */
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	class AssignExclusiveDemandsToLicense: LicenseAssignmentStep
	{
		protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
		{
			// assignedCount is passed by reference, so any change the callee makes is visible to
			// the caller; the return value is forwarded as is.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, LicenseUsage.Exclusive, AssignmentType.DefaultLicense, ref assignedCount);
		}

		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			// The second pairs cover LicenseProvider and Direct, each with both AlternativeLicense
			// and DefaultLicense.
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> result = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
			{
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.DefaultLicense, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.DefaultLicense, LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.DefaultLicense, LicenseUsage.Direct, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.DefaultLicense, LicenseUsage.Direct, AssignmentType.DefaultLicense)
			};

			// This is checked on each call, not cached.
			if(global::talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				result.Add(new LicenseGenericUnAssignmentHandler(LicenseUsage.Exclusive, AssignmentType.DefaultLicense, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return result;
		}
	}
}
