/*
 * Defines the fingerprint lifecycle: Init and Valid carry actions (InitFingerprintActionDescriptor
 * and ClassifyFingerprintActionDescriptor), while Compliant and NonCompliant carry none. Init may
 * move to any of the other three states, and those three may move freely among each other, but no
 * transition leads back to Init.
 */
using System;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Fingerprint
{
    public class FingerprintStateMachine : StateMachine
    {
        public FingerprintStateMachine()
        {
            State<FingerprintState> init = new State<FingerprintState>(FingerprintState.Init, () => new InitFingerprintActionDescriptor());
            State<FingerprintState> valid = new State<FingerprintState>(FingerprintState.Valid, () => new ClassifyFingerprintActionDescriptor());
            State<FingerprintState> compliant = new State<FingerprintState>(FingerprintState.Compliant);
            State<FingerprintState> non_compliant = new State<FingerprintState>(FingerprintState.NonCompliant);
            

            this.AddState(init);
            this.AddState(valid);
            this.AddState(compliant);
            this.AddState(non_compliant);
           

            // Init to Valid is the move InitFingerprintActionDescriptor asks for, since it always
            // targets Valid with reason Valid_Waiting.
            this.AddTransition(init, valid);
            this.AddTransition(init, compliant);
            this.AddTransition(init, non_compliant);

            // Valid to Compliant and Valid to NonCompliant are the moves the classification action
            // requests.
            this.AddTransition(valid, compliant);
            this.AddTransition(valid, non_compliant);

            this.AddTransition(compliant, valid);
            this.AddTransition(compliant, non_compliant);

            this.AddTransition(non_compliant, valid);
            this.AddTransition(non_compliant, compliant);

        }

        protected override string StateDataDefinition => DataSchemaHelper.FingerprintStateDataDefinitionName;
        protected override Guid TypeId => DataSchemaHelper.SPSApplicationTypeId;
    }
}
