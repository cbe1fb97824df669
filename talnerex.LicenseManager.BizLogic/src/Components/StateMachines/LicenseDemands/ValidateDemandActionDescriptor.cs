/*
 * Action of the WaitingForConfirmation demand state: it runs DemandValidationManager on the demand
 * and requests exactly one state change based on the result.
 */
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Validation;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands
{
    [ExcludeFromCodeCoverage]
    public class ValidateDemandActionDescriptor :
        ObjectStateActionDescriptor<LicenseDemandState, LicenseDemandStateReason>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidateDemandActionDescriptor"/> class.
        /// </summary>
        public ValidateDemandActionDescriptor()
            : base(StateManager.Instance)
        {
        }

        /// <summary>
        /// Perform the validation of the demands
        /// </summary>
        protected override void Run(ActivateStateEventArgs<LicenseDemandState, LicenseDemandStateReason> e)
        {
            ValidateDemandResult validationResult = DemandValidationManager.ValidateDemand(e.Object.ObjectId);

            // Starts from Valid with Valid_Qualified, which stands only when the result is Valid.
            LicenseDemandState newState = LicenseDemandState.Valid;
            LicenseDemandStateReason newStateReason = LicenseDemandStateReason.Valid_Qualified;

            if (validationResult != ValidateDemandResult.Valid)
            {
                newState = LicenseDemandState.Invalid;
                // Any failure defaults to Invalid_NotValidated. Two results get their own reasons:
                // InvalidConsumerConsolidation gives Invalid_ConsolidationFailure and
                // NegativeCount gives Invalid_ChildCountNegative, while any other non-Valid result
                // keeps the default.
                newStateReason = LicenseDemandStateReason.Invalid_NotValidated;
                if (validationResult == ValidateDemandResult.InvalidConsumerConsolidation)
                {
                    newStateReason = LicenseDemandStateReason.Invalid_ConsolidationFailure;
                }
                else if (validationResult == ValidateDemandResult.NegativeCount)
                {
                    newStateReason = LicenseDemandStateReason.Invalid_ChildCountNegative;
                }
            }
            // Both target states, Valid and Invalid, have transitions from WaitingForConfirmation
            // in LicenseDemandStateMachine.
            SetState(e.Context.ProcessContext, newState, newStateReason);
        }
    }
}
