/*
 * Handles the Initiated state of a license, which LicenseStateMachine binds to this descriptor;
 * running it moves the license to Unused with reason InitiatedObject.
 */
using Valnonex.WorkProcess.Core.StateManager;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses
{
    [ExcludeFromCodeCoverage]
    public class InitLicenseActionDescriptor :
        ObjectStateActionDescriptor<LicenseState, LicenseStateReason>
    {
        public InitLicenseActionDescriptor()
            : base(StateManager.Instance)
        {
            
        }

        protected override void Run(ActivateStateEventArgs<LicenseState, LicenseStateReason> e)
        {
            SetState(e.Context.ProcessContext, LicenseState.Unused, LicenseStateReason.InitiatedObject);
        }
    }
}
