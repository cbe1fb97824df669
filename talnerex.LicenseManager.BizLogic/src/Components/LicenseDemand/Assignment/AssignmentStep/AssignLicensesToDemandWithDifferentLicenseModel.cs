/*
 * Assignment step that delegates to AssignmentLicenseDemandManager with ChangeLicenseModel usage
 * and the AlternativeLicense type, passing assignedCount through by ref.
 */
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    public class AssignLicensesToDemandWithDifferentLicenseModel : 
        LicenseDemandAssignmentStep
    {
        #region Protected Method Implementation

        protected override int AssignLicenses(LicenseDemandAssignmentInfo demand,
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignmentLicenseDemandManager.Instance.AssignLicensesToDemand(
                ctx, demand, LicenseUsage.ChangeLicenseModel, AssignmentType.AlternativeLicense, ref assignedCount);
        }

        /// <summary>
        /// Returns null rather than a list, so this step supplies no unassignment handlers.
        /// </summary>
        protected override IEnumerable<GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>> GetUnAssignmentSteps()
        {
            return null;
        }

        #endregion Protected Method Implementation
    }
}
