/*
 * Defines the assignment step for demands with Direct usage and the DefaultLicense type. It hands
 * the actual assignment to the shared AssignmentLicenseManager singleton. It also builds the
 * matching list of unassignment handlers, with one more handler added when automatic license model
 * changes are enabled.
 */
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	class AssignDirectDemandsToLicense: LicenseAssignmentStep
	{
		protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
		{
			// The callee's result is returned unchanged, and assignedCount is passed by reference
			// so the callee can update the caller's running total.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, LicenseUsage.Direct, AssignmentType.DefaultLicense, ref assignedCount);
		}

		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			// Each handler starts with this step's own Direct/DefaultLicense pair; only the second
			// usage and type pair differs across the four entries.
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> result = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
			{
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.DefaultLicense, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.DefaultLicense, LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.DefaultLicense, LicenseUsage.Direct, AssignmentType.AlternativeLicense),
				new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.DefaultLicense, LicenseUsage.NearestLicensePool, AssignmentType.DefaultLicense)
			};

			// The global flag is read on every call, so a configuration change affects the next
			// list built here.
			if(global::talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				result.Add(new LicenseGenericUnAssignmentHandler(LicenseUsage.Direct, AssignmentType.DefaultLicense, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return result;
		}
	}
}
