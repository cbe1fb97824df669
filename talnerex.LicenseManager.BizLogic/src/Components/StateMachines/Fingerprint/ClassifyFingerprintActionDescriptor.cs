/*
 * Serves as the action of the Valid state in FingerprintStateMachine: it asks
 * FingerprintAssignment to classify the fingerprint and turns the result into a target state and
 * reason. A Compliant result, or one of three non-compliance results, is handed to the inherited
 * SetState. Any other result keeps the fingerprint in Valid, and only the stored reason is
 * rewritten to Valid_Dispersed with a direct update command.
 */
using System;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.SPS.DataLayer.Command;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Fingerprint
{
    internal class ClassifyFingerprintActionDescriptor :
        ObjectStateActionDescriptor<FingerprintState, FingerprintStateReason>
    {
        public ClassifyFingerprintActionDescriptor()
            : base(StateManager.Instance)
        {

        }

        protected override void Run(ActivateStateEventArgs<FingerprintState, FingerprintStateReason> e)
        {
            FingerprintClassificationResult result = FingerprintAssignment.Instance.ClassifyFingerprint(e.Context.ProcessContext, e.Object.ObjectId);

            this.SetClassification(e.Context.ProcessContext, e.Object.ObjectId, result);
        }

        private void SetClassification(ProcessContext ctx, Guid fingerprintObjId, FingerprintClassificationResult result)
        {
            // These defaults are kept when the switch matches no case, so every classification
            // result other than the four listed ends as Valid with reason Valid_Dispersed.
            FingerprintState state = FingerprintState.Valid;
            FingerprintStateReason reason = FingerprintStateReason.Valid_Dispersed;

            switch (result)
            {
                case FingerprintClassificationResult.Compliant:
                    state = FingerprintState.Compliant;
                    reason = FingerprintStateReason.Compliant_Qualified;
                    break;
                case FingerprintClassificationResult.MissingSoftwareRequest:
                    state = FingerprintState.NonCompliant;
                    reason = FingerprintStateReason.Valid_MleMissMeetsSwa;
                    break;
                case FingerprintClassificationResult.MissingSoftwareMeets:
                    state = FingerprintState.NonCompliant;
                    reason = FingerprintStateReason.Valid_MleSurpMeetsSwa;
                    break;
                case FingerprintClassificationResult.SurpResolvedLicenseMetric:
                    state = FingerprintState.NonCompliant;
                    reason = FingerprintStateReason.Valid_MleSurpMeetsLeu;
                    break;
            }
            
            // This pair survives only when no case matched, because each case sets Compliant or
            // NonCompliant. Staying in Valid needs no transition, so only the reason column is
            // written.
            if (state == FingerprintState.Valid
                && reason == FingerprintStateReason.Valid_Dispersed)
            {
                this.SetFigerprintStateReason(fingerprintObjId, FingerprintState.Valid, FingerprintStateReason.Valid_Dispersed);
            }
            else
            {
                SetState(ctx, state, reason);
            }
        }

        /// <summary>
        /// Writes the reason as its integer value into the Reason column, but only on the row whose
        /// object ID matches and whose State equals currentState; if the stored state differs, no
        /// row changes.
        /// </summary>
        internal void SetFigerprintStateReason(Guid figerprintObjId, FingerprintState currentState, FingerprintStateReason targetReason)
        {
            UpdateQueryCommand cmd = new UpdateQueryCommand(
                DataSchemaHelper.SPSApplicationClassStateId,
                "Reason",
                string.Format("{0} AS Reason", (int)targetReason),
                string.Format("[Expression-ObjectID] = '{0}' And State = {1}", figerprintObjId, (int)currentState));

            DataLayerHelper.ExecuteCommand(cmd);
        }

    }
}
