/*
 * Assignment step that has AssignmentLicenseDemandManager assign license-provider licenses of the
 * DefaultLicense type to a demand, with assignedCount passed through by ref. Its unassignment
 * handlers pair LicenseProvider/DefaultLicense first with LicenseProvider/AlternativeLicense and
 * then with NearestLicensePool/DefaultLicense.
 */
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    internal class AssignLicenseProviderLicensesToDemand :
        LicenseDemandAssignmentStep
    {
        #region Protected Method Implementation

        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, 
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(
                ctx, demand, LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense, ref assignedCount);
        }

        protected override System.Collections.Generic.IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            var unAssignmentSteps = new System.Collections.Generic.List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
            {
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense),
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense, LicenseUsage.NearestLicensePool, AssignmentType.DefaultLicense)
            };

            // Only when automatic change of license model is enabled is a
            // ChangeLicenseModel/AlternativeLicense handler appended as the last entry.
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.DefaultLicense,
                    LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
            }
            return unAssignmentSteps;
        }

        #endregion Protected Method Implementation
    }
}
