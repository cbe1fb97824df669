/*
 * Assignment step that has AssignmentLicenseDemandManager assign license-provider licenses of the
 * AlternativeLicense type to a demand, passing assignedCount through by ref. Its unassignment
 * handlers pair LicenseProvider/AlternativeLicense first with NearestLicensePool and then with
 * LeastDifferenceOfVersion, both with AlternativeLicense, in that list order.
 */
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    internal class AssignLicenseProviderDowngradeLicensesToDemand :
        LicenseDemandAssignmentStep
    {
        #region Protected Method Implementation

        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, 
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(
                ctx, demand, LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, ref assignedCount);
        }

        protected override System.Collections.Generic.IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            var unAssignmentSteps = new System.Collections.Generic.List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
            {
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, LicenseUsage.NearestLicensePool, AssignmentType.AlternativeLicense),
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense, LicenseUsage.LeastDifferenceOfVersion, AssignmentType.AlternativeLicense)
            };

            // A third handler, for ChangeLicenseModel with AlternativeLicense, is appended after
            // the other two only when automatic change of license model is enabled in the global
            // configuration.
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                unAssignmentSteps.Add(new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.LicenseProvider, AssignmentType.AlternativeLicense,
                    LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense));
            }

            return unAssignmentSteps;
        }

        #endregion Protected Method Implementation
    }
}
