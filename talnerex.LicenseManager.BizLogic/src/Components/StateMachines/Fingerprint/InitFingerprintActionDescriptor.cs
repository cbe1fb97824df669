/*
 * Action of the Init state: it hands Valid with reason Valid_Waiting to the inherited SetState
 * unconditionally, so a new fingerprint heads for Valid, the state whose action classifies it.
 */
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Fingerprint
{
    internal class InitFingerprintActionDescriptor :
        ObjectStateActionDescriptor<FingerprintState, FingerprintStateReason>
    {
        public InitFingerprintActionDescriptor()
            : base(StateManager.Instance)
        {
        }
        protected override void Run(
            ActivateStateEventArgs<FingerprintState, FingerprintStateReason> e) => 
            SetState(e.Context.ProcessContext, FingerprintState.Valid, FingerprintStateReason.Valid_Waiting);
    }
}
