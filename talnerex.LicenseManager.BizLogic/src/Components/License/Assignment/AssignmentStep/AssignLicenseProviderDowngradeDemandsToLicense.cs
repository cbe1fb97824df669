/*
 * Defines an assignment step that assigns LicenseProvider demands to a license with the
 * alternative assignment type. It also gives the base step its unassignment handlers, each pairing
 * that usage and type with NearestLicensePool, LeastDifferenceOfVersion or, when enabled,
 * ChangeLicenseModel.
 */
using System;
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;
using DM = talnerex.LicenseManager.BizLogic.Components.License;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	internal class AssignLicenseProviderDowngradeDemandsToLicense : LicenseAssignmentStep
	{
		protected override Int32 AssignDemands(LicenseAssignmentInfo license, ref Int32 assignedCount, ProcessContext ctx)
		{
			// The result comes straight from the shared assignment manager, which also advances
			// assignedCount through the ref parameter.
			return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, DM.LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, ref assignedCount);
		}

		protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
		{
			List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> unassignments = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>		
				{
					new LicenseGenericUnAssignmentHandler(DM.LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, DM.LicenseUsage.NearestLicensePool, AssignmentType.AlternativeLicense),					
					new LicenseGenericUnAssignmentHandler(DM.LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, DM.LicenseUsage.LeastDifferenceOfVersion, AssignmentType.AlternativeLicense)
				};

			// The flag is read on each call rather than cached here; when it is set, the
			// ChangeLicenseModel handler is appended after the two fixed ones, giving three
			// handlers instead of two.
			if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
			{
				unassignments.Add(new LicenseGenericUnAssignmentHandler(DM.LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, DM.LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
			}

			return unassignments;
		}
	}
}
