/*
 * Assignment step that has AssignmentLicenseDemandManager assign OEM licenses of the
 * AlternativeLicense type to a demand, passing assignedCount through by ref. Its unassignment
 * handlers always include an OEM/AlternativeLicense pairing with
 * LeastDifferenceOfVersion/AlternativeLicense.
 */
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    public class AssignOemDowngradeLicensesToDemand : 
        LicenseDemandAssignmentStep
    {
        #region Protected Method Implementation

        protected override System.Collections.Generic.IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            var unAssignmentSteps = new System.Collections.Generic.List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
            {
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.OEM, AssignmentType.AlternativeLicense, LicenseUsage.LeastDifferenceOfVersion,
                    AssignmentType.AlternativeLicense)
            };

            // The ChangeLicenseModel handler is appended after the LeastDifferenceOfVersion one
            // only when automatic change of license model is enabled.
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.OEM, AssignmentType.AlternativeLicense,
                    LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
            }

            return unAssignmentSteps;
        }

        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand,
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(
                ctx, demand, LicenseUsage.OEM, AssignmentType.AlternativeLicense, ref assignedCount);
        }

        #endregion Protected Method Implementation
    }
}
