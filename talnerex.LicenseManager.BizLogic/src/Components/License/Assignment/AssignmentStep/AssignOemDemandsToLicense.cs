/*
 * Implements the step that assigns OEM demands with the default assignment type, after giving the
 * base step a list of unassignment handlers. Each handler pairs this step's OEM/default
 * combination with another usage and type: LicenseProvider, Direct and Exclusive in both
 * alternative and default form, OEM in alternative form, and ChangeLicenseModel only when
 * automatic license model change is enabled. The assignment itself goes to the shared
 * AssignmentLicenseManager, which reports through the returned value and the ref count.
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
    /// Assigns demands with usage 'OEM' with default preference.
    /// 
	/// If there are some licenses with previously lower level priority that could not be assigned with their preferences, this step
	/// will unassign them first.
    /// 
	/// e.g. appropriate license that could not be assigned with preference 'alternative'
	/// 
	/// </summary>
    public class AssignOemDemandsToLicense : LicenseAssignmentStep
    {
        protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
        {
            // Seven fixed handlers are built in this order; for each of LicenseProvider, Direct
            // and Exclusive, the alternative pairing comes before the default one.
            List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> unassignments = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
				{
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.Direct, AssignmentType.AlternativeLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.Direct, AssignmentType.DefaultLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.Exclusive, AssignmentType.AlternativeLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.Exclusive, AssignmentType.DefaultLicense),
					new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.OEM, AssignmentType.AlternativeLicense),
				};

            // Read on each call; when set, an eighth handler for ChangeLicenseModel with the
            // alternative type is appended at the end of the list.
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                unassignments.Add(new LicenseGenericUnAssignmentHandler(DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, DMLicense.LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
            }

            return unassignments;
        }

        protected override Int32 AssignDemands(LicenseAssignmentInfo license, ref Int32 assignedCount, ProcessContext ctx)
        {
            // Same manager call as the OEM downgrade step, differing only in passing
            // DefaultLicense as the assignment type.
            return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, DMLicense.LicenseUsage.OEM, AssignmentType.DefaultLicense, ref assignedCount);
        }
    }
}
