/*
 * Provides an assignment step that sends OEM and ChangeLicenseModel as one combined usage value,
 * with the alternative assignment type, to the shared assignment manager. It gives the base step a
 * single unassignment handler for that combination.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.SPS.BizLayer.Services.Processes;
using DM = talnerex.LicenseManager.BizLogic.Components.License;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
    /// <summary>
    /// Assigns demands with usage OEM and ChangeLicenseModel with a license model different from the usage and
    /// if error occurred the unassigns the license.        
    /// </summary>
    class AssignOEMDemandsToLicenseWithDifferentLicenseModel : LicenseAssignmentStep
    {
        protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
        {
            // The bitwise OR treats LicenseUsage as a flags value, so the manager receives both
            // usages in one call.
            return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, DM.LicenseUsage.OEM | DM.LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense, ref assignedCount);
        }

        protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
        {
            // The ChangeLicenseModel handler is added here without checking the
            // EnableAutomaticChangeOfLicenseModel setting, unlike the other OEM and
            // LicenseProvider steps.
            List<GenericUnAssignmentHandler<LicenseAssignmentInfo>> unassignments = new List<GenericUnAssignmentHandler<LicenseAssignmentInfo>>
				{					
					new LicenseGenericUnAssignmentHandler(DM.LicenseUsage.OEM | DM.LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense, DM.LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense)
				};
            return unassignments;
        }
    }
}
