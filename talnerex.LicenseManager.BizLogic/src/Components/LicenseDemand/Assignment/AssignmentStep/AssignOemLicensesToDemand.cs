/*
 * Assignment step that has AssignmentLicenseDemandManager assign OEM licenses of the
 * DefaultLicense type to a demand, passing assignedCount through by ref. By default its single
 * unassignment handler pairs OEM/DefaultLicense with OEM/AlternativeLicense.
 */
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    public class AssignOemLicensesToDemand : 
        LicenseDemandAssignmentStep
    {
        #region Protected Method Implementation

        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand, 
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(
                ctx, demand, LicenseUsage.OEM, AssignmentType.DefaultLicense, ref assignedCount);
        }

        protected override System.Collections.Generic.IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            var unAssignmentFunctions = new System.Collections.Generic.List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
            {
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.OEM, AssignmentType.DefaultLicense, LicenseUsage.OEM, AssignmentType.AlternativeLicense)
            };

            // With the flag on, the list is replaced instead of extended. Only the
            // ChangeLicenseModel handler, whose first pair is OEM/AlternativeLicense, is returned,
            // and the default handler is dropped.
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                unAssignmentFunctions = new System.Collections.Generic.List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
                {
                    new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.OEM, AssignmentType.AlternativeLicense, LicenseUsage.ChangeLicenseModel,
                        AssignmentType.AlternativeLicense)
                };
            }

            return unAssignmentFunctions;
        }

        #endregion Protected Method Implementation
    }
}
