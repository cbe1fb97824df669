/*
 * Defines the license demand lifecycle as nine states and the allowed moves between them, and
 * hooks every completed transition to keep per-software demand counts and demand statistics in
 * step. Five states carry actions: Init, WaitingForConfirmation (validation), Valid
 * (qualification), Unconsolidated (consolidation) and AssigningLicenses (license assignment).
 * Invalid, ReadyToConfirm, Disposed and Consolidated carry none. No transition leads back to Init.
 * State data is tied to the demand state data definition and the license demand type ID from
 * DataSchemaHelper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands
{
    /// <summary>
    /// Provides basic management of the lifecycle of a license demand.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LicenseDemandStateMachine : StateMachine
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseDemandStateMachine"/> class.
        /// </summary>
        public LicenseDemandStateMachine()
        {
            #region States Configuration

            var init = new State<LicenseDemandState>(LicenseDemandState.Init, () => new InitDemandActionDescriptor());

            // ValidateDemandActionDescriptor runs here and targets either Valid or Invalid,
            // matching the two transitions out of this state.
            var waitingForConfirmation = new State<LicenseDemandState>(LicenseDemandState.WaitingForConfirmation, () => new ValidateDemandActionDescriptor());
            var invalid = new State<LicenseDemandState>(LicenseDemandState.Invalid);
            // QualifyDemandActionDescriptor either moves the demand to Unconsolidated or keeps it
            // in Valid and only rewrites its reason.
            var valid = new State<LicenseDemandState>(LicenseDemandState.Valid, () => new QualifyDemandActionDescriptor());
            // ConsolidateDemandActionDescriptor is the action here; qualification sends
            // unqualified demands to this state with reason Valid_Unqualified.
            var unconsolidated = new State<LicenseDemandState>(LicenseDemandState.Unconsolidated, () => new ConsolidateDemandActionDescriptor());
            var assigningLicenses = new State<LicenseDemandState>(LicenseDemandState.AssigningLicenses, () => new AssignLicensesActionDescriptor());
            var disposed = new State<LicenseDemandState>(LicenseDemandState.Disposed);
            // ReadyToConfirm is reached from Valid, Invalid, Unconsolidated, AssigningLicenses and
            // Consolidated.
            var consolidated = new State<LicenseDemandState>(LicenseDemandState.Consolidated);
            var readyToConfirm = new State<LicenseDemandState>(LicenseDemandState.ReadyToConfirm);

            this.AddState(init);

            this.AddState(waitingForConfirmation);

            this.AddState(valid);

            this.AddState(invalid);

            this.AddState(unconsolidated);

            this.AddState(assigningLicenses);

            this.AddState(readyToConfirm);

            this.AddState(disposed);

            this.AddState(consolidated);

            #endregion

            #region Transitions Configuration

            // from init state
            this.AddTransition(init, waitingForConfirmation);
            // Besides moving on to confirmation, a new demand can only be disposed.
            this.AddTransition(init, disposed);

            // from waiting for confirmation state
            this.AddTransition(waitingForConfirmation, valid);
            this.AddTransition(waitingForConfirmation, invalid);

            // from valid state
            this.AddTransition(valid, readyToConfirm);
            // Valid can go back to WaitingForConfirmation, the state whose action validates the
            // demand.
            this.AddTransition(valid, waitingForConfirmation);
            this.AddTransition(valid, disposed);
            this.AddTransition(valid, unconsolidated);
            this.AddTransition(valid, invalid);

            // from invalid state
            this.AddTransition(invalid, valid);
            // Invalid can move to every state except Init, AssigningLicenses and Consolidated,
            // including straight to Valid without passing through WaitingForConfirmation.
            this.AddTransition(invalid, readyToConfirm);
            this.AddTransition(invalid, unconsolidated);
            this.AddTransition(invalid, disposed);
            this.AddTransition(invalid, waitingForConfirmation);

            // from unconsolidated state
            this.AddTransition(unconsolidated, assigningLicenses);
            this.AddTransition(unconsolidated, valid);
            this.AddTransition(unconsolidated, readyToConfirm);
            this.AddTransition(unconsolidated, disposed);
            this.AddTransition(unconsolidated, invalid);

            // from assigning licenses state
            this.AddTransition(assigningLicenses, valid);
            // Consolidated is reachable only from AssigningLicenses.
            this.AddTransition(assigningLicenses, consolidated);
            this.AddTransition(assigningLicenses, readyToConfirm);
            this.AddTransition(assigningLicenses, disposed);
            this.AddTransition(assigningLicenses, waitingForConfirmation);
            this.AddTransition(assigningLicenses, invalid);

            // from readyToConfirm state
            this.AddTransition(readyToConfirm, valid);
            // AssigningLicenses is entered only from Unconsolidated, ReadyToConfirm, Disposed and
            // Consolidated.
            this.AddTransition(readyToConfirm, assigningLicenses);
            this.AddTransition(readyToConfirm, invalid);

            // from disposed state
            this.AddTransition(disposed, valid);
            // Disposed is not terminal: it can return to Valid, AssigningLicenses or Invalid.
            this.AddTransition(disposed, assigningLicenses);
            this.AddTransition(disposed, invalid);

            // from consolidated state
            this.AddTransition(consolidated, valid);
            this.AddTransition(consolidated, assigningLicenses);
            this.AddTransition(consolidated, readyToConfirm);
            this.AddTransition(consolidated, disposed);
            this.AddTransition(consolidated, waitingForConfirmation);
            // Consolidated can move to every state except Init, Unconsolidated and itself.
            this.AddTransition(consolidated, invalid);

            #endregion
        }

        #endregion

        #region Definition

        /// <summary>
        /// Called when a transit is complete.
        /// </summary>
        /// <param name="args">The <see cref="TransitEventArgs{T,K}"/> instance containing the event data.</param>
        protected override void OnTransitComplete<T, K>(TransitEventArgs<T, K> args)
        {
            // update the software demand count based on the soruce and target state info
            Software.Instance.UpdateSoftwareDemandCount(
                args.Object.ObjectId,
                (ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason>)Convert(args.SourceStateInfo),
                (ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason>)Convert(args.TargetStateInfo));

            // updates the demand statistics
            LicenseDemand.LicenseDemandStatistics.UpdateDemandStatistics(
                args.Object.ObjectId,
                (ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason>)Convert(args.SourceStateInfo),
                (ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason>)Convert(args.TargetStateInfo));

            // The base handler is called only after both updates; an exception from either one
            // keeps it from running.
            base.OnTransitComplete(args);
        }

        /// <summary>
        /// Convert the generic object status info into a status info for a demand
        /// </summary>
        /// <param name="source">The source.</param>
        private static object Convert<T, K>(ObjectStateInfo<T, K> source)
        {
            // When T and K are the demand state and reason types, the same instance is returned as
            // object, which lets the caller cast it to the concrete demand type; for any other
            // type pair it returns null.
            if (typeof(T) == typeof(LicenseDemandState) && typeof(K) == typeof(LicenseDemandStateReason))
            {
                return source;
            }
            return null;
        }

        /// <summary>
        /// Gets the state data definition.
        /// </summary>
        /// <value>
        /// The state data definition.
        /// </value>
        protected override string StateDataDefinition
        {
            get
            {
                // Supplies the demand state data definition name from DataSchemaHelper to the base
                // machine.
                return DataSchemaHelper.DemandStateDataDefinitionName;
            }
        }

        /// <summary>
        /// Gets the type id.
        /// </summary>
        /// <value>
        /// The type id.
        /// </value>
        protected override Guid TypeId
        {
            get
            {
                // Supplies the license demand type ID, tying this machine to license demand
                // objects.
                return DataSchemaHelper.LCMLicenseDemandTypeId;
            }
        }
        #endregion
    }
}
