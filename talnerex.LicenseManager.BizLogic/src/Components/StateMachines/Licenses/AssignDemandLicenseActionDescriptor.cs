/*
 * Handles the Available state of a license, which LicenseStateMachine binds to this descriptor. It
 * first tries to assign demands to the license. It moves the license to Used when that assignment
 * returns a positive value or the license has update licenses. Otherwise it records a failure
 * reason and keeps the license Available.
 */
using Valnonex.WorkProcess.Core.StateManager;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses
{
    [ExcludeFromCodeCoverage]
    public class AssignDemandLicenseActionDescriptor :
        ObjectStateActionDescriptor<LicenseState, LicenseStateReason>
    {
        public AssignDemandLicenseActionDescriptor()
            : base(StateManager.Instance)
        {
        }

        protected override void Run(ActivateStateEventArgs<LicenseState, LicenseStateReason> e)
        {
            // The || short-circuits, so AssignDemands always runs first and GetUpdateLicenses is
            // only queried when AssignDemands returns zero or less.
            if (AssignmentLicenseManager.Instance.AssignDemands(e.Context.ProcessContext, e.Object.ObjectId) > 0
                || License.LicenseManager.Instance.GetUpdateLicenses(e.Object.ObjectId).Count > 0)
            {
                SetState(e.Context.ProcessContext,
                         LicenseState.Used,
                         LicenseStateReason.AssignDemand);
            }
            else
            {
                // Unlike the success branch, this writes the state and reason through the license
                // manager instead of SetState.
                License.LicenseManager.Instance.SetLicenseStateReason(e.Object.ObjectId,
                        LicenseState.Available,
                        LicenseStateReason.AssignAndValidatbeDemandFailure);
            }
        }
    }
}
