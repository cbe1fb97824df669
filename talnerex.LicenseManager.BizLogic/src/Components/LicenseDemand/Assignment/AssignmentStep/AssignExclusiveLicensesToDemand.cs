/*
 * Defines the step that assigns exclusive licenses of the default type to a demand, and the
 * handlers that say which existing assignments may be released for it. AssignLicenses hands
 * Exclusive usage with DefaultLicense type to the shared AssignmentLicenseDemandManager.
 * GetUnAssignmentSteps lists four handlers covering license-provider and direct assignments of
 * both types, and appends a license-model change handler when the global configuration flag is
 * set.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    internal class AssignExclusiveLicensesToDemand : LicenseDemandAssignmentStep
    {
        /// <summary>
        /// This differs from the exclusive downgrade step only in the DefaultLicense type.
        /// assignedCount travels by reference to the manager, whose int result is returned.
        /// </summary>
        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(ctx,
                demand,
                LicenseUsage.Exclusive,
                AssignmentType.DefaultLicense,
                ref assignedCount);
        }

        protected override IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            // All entries use Exclusive/DefaultLicense as the assignment side, so their conditions
            // rely on an exclusive-usage record with remaining count rather than on priority.
            // Compared with the exclusive downgrade step, this list has no
            // least-version-difference entry.
            var unAssignmentSteps = new List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
                                    {
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Exclusive,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.LicenseProvider,
                                                                                    AssignmentType.AlternativeLicense),
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Exclusive,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.LicenseProvider,
                                                                                    AssignmentType.DefaultLicense),
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Exclusive,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.AlternativeLicense),
                                        new LicenseDemandGenericUnAssignmentHandler(
                                                                                    LicenseUsage.Exclusive,
                                                                                    AssignmentType.DefaultLicense,
                                                                                    LicenseUsage.Direct,
                                                                                    AssignmentType.DefaultLicense)
                                    };

            // Change license model only when product level downgrading rule is enabled
            if (SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                // The model change releases alternative-type assignments while this step assigns
                // default-type ones. It only contributes when the demand has an original license
                // model, since otherwise its condition matches nothing.
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.Exclusive,
                    AssignmentType.DefaultLicense,
                    LicenseUsage.ChangeLicenseModel,
                    AssignmentType.AlternativeLicense));
            }

            // Four handlers with the flag off and five with it on, in a fresh list on each call.
            return unAssignmentSteps;
        }
    }
}
