/*
 * Assignment step whose usage is the combination OEM | ChangeLicenseModel. A single LicenseUsage
 * value carries both flags into AssignmentLicenseDemandManager, together with the
 * AlternativeLicense type.
 */
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    public class AssignOEMLicensesToDemandWithDifferentLicenseModel : 
        LicenseDemandAssignmentStep
    {
        #region Protected Method Implementation

        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand,
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(
                ctx, demand, LicenseUsage.OEM | LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense, ref assignedCount);
        }

        /// <summary>
        /// Always returns one handler, pairing the combined OEM | ChangeLicenseModel usage with
        /// ChangeLicenseModel/AlternativeLicense; this step does not read
        /// EnableAutomaticChangeOfLicenseModel.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            var unAssignmentSteps = new System.Collections.Generic.List<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>>
            {
                new LicenseDemandGenericUnAssignmentHandler(LicenseUsage.OEM | LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense, 
                    LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense)
            };

            return unAssignmentSteps;
        }

        #endregion Protected Method Implementation
    }
}
