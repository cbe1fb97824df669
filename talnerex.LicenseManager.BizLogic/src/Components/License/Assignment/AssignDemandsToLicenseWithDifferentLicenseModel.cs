/*
 * A license assignment step that hands demands to a license whose license model differs from
 * theirs, by delegating to the shared manager with model-change usage and alternative-license
 * assignment type.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment
{
    public class AssignDemandsToLicenseWithDifferentLicenseModel : LicenseAssignmentStep
    {
        protected override int AssignDemands(LicenseAssignmentInfo license, ref int assignedCount, ProcessContext ctx)
        {
            // The manager updates assignedCount through the ref, and returns 0 when its conditions
            // fail or otherwise the license's remaining rights, with int.MaxValue for unlimited.
            return AssignmentLicenseManager.Instance.AssignDemandsToLicense(ctx, license, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense, ref assignedCount);
        }

        protected override IEnumerable<GenericUnAssignmentHandler<LicenseAssignmentInfo>> GetUnAssignmentSteps()
        {
            return null;
        }
    }
}
