/*
 * Defines the assignment step for demands with LicenseProvider usage and the DefaultLicense type,
 * passing the work to AssignmentLicenseManager. Its unassignment list holds one fixed handler. A
 * ChangeLicenseModel handler is added when automatic license model changes are enabled.
 */
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	class AssignLicenseProviderDemandsToLicense: LicenseAssignmentStep
	{
		protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
		{
			// assignedCount is shared by reference with the callee; the result is returned
			// unchanged.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense, ref assignedCount);
		}

		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			// The single fixed handler pairs LicenseProvider/DefaultLicense with
			// LicenseProvider/AlternativeLicense.
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> result = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
			{
				new LicenseGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense)
			};

			if(global::talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				result.Add(new LicenseGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return result;
		}
	}
}
