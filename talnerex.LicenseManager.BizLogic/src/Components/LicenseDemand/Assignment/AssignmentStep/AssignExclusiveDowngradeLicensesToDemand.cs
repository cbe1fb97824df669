/*
 * Defines the step that assigns exclusive licenses of the alternative (downgrade) type to a
 * demand, together with the handlers that say which existing assignments can be released for it.
 * AssignLicenses passes Exclusive usage and AlternativeLicense type to the shared
 * AssignmentLicenseDemandManager. GetUnAssignmentSteps builds the widest list of these steps: both
 * types from license providers, both types of direct use, and the least-version-difference case.
 * It adds a license-model change handler when the global configuration flag is set.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    internal class AssignExclusiveDowngradeLicensesToDemand : LicenseDemandAssignmentStep
    {
        /// <summary>
        /// This is the same delegation as the other steps, with Exclusive usage and
        /// AlternativeLicense type. assignedCount is shared with the manager by reference, and the
        /// returned int comes straight from it.
        /// </summary>
        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(ctx,
                demand,
                LicenseUsage.Exclusive,
                AssignmentType.AlternativeLicense,
                ref assignedCount);
        }

        protected override IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            // Every handler here is built with Exclusive/AlternativeLicense as the assignment
            // side. Because the assignment usage carries the Exclusive flag, the handler's
            // conditions require an exclusive-usage record with free count for the target instead
            // of comparing priorities. So these entries are not limited by the priority of the
            // assignments they release.
            var unAssignmentSteps = new List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
                                        {
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Exclusive,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.LicenseProvider,
                                                                                        AssignmentType.AlternativeLicense),
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Exclusive,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.LicenseProvider,
                                                                                        AssignmentType.DefaultLicense),
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Exclusive,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.Direct,
                                                                                        AssignmentType.AlternativeLicense),
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Exclusive,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.Direct,
                                                                                        AssignmentType.DefaultLicense),
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Exclusive,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.LeastDifferenceOfVersion,
                                                                                        AssignmentType.AlternativeLicense)
                                        };

            // Change license model only when product level downgrading rule is enabled
            if (SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                // Appended only under the global flag. When the demand has no original license
                // model, this handler's condition becomes one that matches nothing.
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.Exclusive,
                    AssignmentType.AlternativeLicense,
                    LicenseUsage.ChangeLicenseModel,
                    AssignmentType.AlternativeLicense));
            }

            // The caller receives five handlers with the flag off and six with it on.
            return unAssignmentSteps;
        }
    }
}
