/*
 * Defines the step that assigns direct licenses of the default type to a demand, and the handlers
 * that say which existing assignments can be released for it. AssignLicenses delegates to the
 * shared AssignmentLicenseDemandManager with Direct usage and DefaultLicense type.
 * GetUnAssignmentSteps lists four handlers for the Direct/DefaultLicense assignment:
 * license-provider alternative and default, direct alternative, and nearest-pool default. It
 * appends a license-model change handler only when the global configuration enables it.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    internal class AssignDirectLicensesToDemand : LicenseDemandAssignmentStep
    {
        /// <summary>
        /// This is the same call as the downgrade step, but with DefaultLicense where that step
        /// uses AlternativeLicense. assignedCount is passed by reference to the manager, and its
        /// result is returned as is.
        /// </summary>
        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(ctx,
                demand,
                LicenseUsage.Direct,
                AssignmentType.DefaultLicense,
                ref assignedCount);
        }

        protected override IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            // Unlike the direct downgrade step, this list also releases default-type
            // license-provider assignments and alternative-type Direct assignments, but it has no
            // least-version-difference entry.
            var unAssignmentSteps = new List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
                                    {
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.LicenseProvider,
                                                                                    AssignmentType.AlternativeLicense),
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.LicenseProvider,
                                                                                    AssignmentType.DefaultLicense),
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.AlternativeLicense),
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.NearestLicensePool,
                                                                                    AssignmentType.DefaultLicense),
                                    };

            // Change license model only when product level downgrading rule is enabled
            if (SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                // The model change releases AlternativeLicense assignments even though this step
                // assigns DefaultLicense, so this handler's assignment and release types differ.
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.Direct,
                    AssignmentType.DefaultLicense,
                    LicenseUsage.ChangeLicenseModel,
                    AssignmentType.AlternativeLicense));
            }

            // The caller gets four handlers with the flag off and five with it on, and the list is
            // rebuilt on every call.
            return unAssignmentSteps;
        }
    }
}
