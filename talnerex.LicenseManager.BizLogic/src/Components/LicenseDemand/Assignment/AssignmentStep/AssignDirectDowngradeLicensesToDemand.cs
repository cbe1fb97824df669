/*
 * Defines the step that assigns direct licenses of the alternative (downgrade) type to a demand,
 * and the handlers that say which existing assignments may be released for it. AssignLicenses
 * hands the work to the shared AssignmentLicenseDemandManager. GetUnAssignmentSteps pairs the
 * Direct/AlternativeLicense assignment with license-provider, nearest-pool and
 * least-version-difference targets, and adds a license-model change target only when the global
 * configuration enables it.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    internal class AssignDirectDowngradeLicensesToDemand : LicenseDemandAssignmentStep
    {
        /// <summary>
        /// Passes Direct usage with AlternativeLicense type to the shared manager. assignedCount is
        /// handed through by reference, so the manager's update to it reaches the caller, and the
        /// manager's int result is returned unchanged.
        /// </summary>
        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(ctx,
                demand,
                LicenseUsage.Direct,
                AssignmentType.AlternativeLicense,
                ref assignedCount);
        }

        protected override IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            // Each handler takes the assignment usage and type first, then the usage and type to
            // release. Every entry here uses Direct/AlternativeLicense on the assignment side.
            var unAssignmentSteps = new List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
                                        {
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Direct,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.LicenseProvider,
                                                                                        AssignmentType.AlternativeLicense),
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Direct,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.NearestLicensePool,
                                                                                        AssignmentType.AlternativeLicense),
                                            new LicenseDemandGenericUnAssignmentHandler(
                                                                                        LicenseUsage.Direct,
                                                                                        AssignmentType.AlternativeLicense,
                                                                                        LicenseUsage.LeastDifferenceOfVersion,
                                                                                        AssignmentType.AlternativeLicense)
                                        };

            // Change license model only when product level downgrading rule is enabled
            if (SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                // Appended last, so the list holds three handlers when the flag is off and four
                // when it is on.
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.Direct,
                    AssignmentType.AlternativeLicense,
                    LicenseUsage.ChangeLicenseModel,
                    AssignmentType.AlternativeLicense));
            }

            // A new list is built on every call, so a change of the configuration flag shows up on
            // the next call.
            return unAssignmentSteps;
        }
    }
}
