/*
 * Defines the license lifecycle as a graph of eight states and the transitions allowed between
 * them. Only Initiated, Unused and Available are built with a factory for an action descriptor;
 * the other five have none. A conflict manager decides one Used-versus-Available mismatch.
 * StateDataDefinition and TypeId tie the machine to the license schema names from
 * DataSchemaHelper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using static talnerex.LicenseManager.BizLogic.Common.DataContracts.LicenseState;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses
{
    [ExcludeFromCodeCoverage]
    public class LicenseStateMachine : StateMachine
    {
        /// <summary>
        /// Handles a conflict only when the stored state is Used and the expected state is
        /// Available. It resolves it by returning the expected state, so Available wins.
        /// </summary>
        private class UsedToUnused : IStateConflictManager<LicenseState, LicenseStateReason>
        {
            public bool CanFix(LicenseState expected, LicenseState current)
            {
                return current == Used
                       && expected == Available;
            }

            public ObjectStateInfo<LicenseState, LicenseStateReason> ResolveConflict(
                StateConflictEventArgs<LicenseState, LicenseStateReason> args)
            {
                return args.ExpectedState;
            }
        }

        public LicenseStateMachine()
        {
            // Each factory lambda builds a new descriptor every time it is invoked, rather than
            // sharing one instance.
            var init = new State<LicenseState>(Initiated, // init license
                                                                () => new InitLicenseActionDescriptor());
            var unused = new State<LicenseState>(Unused,  // is a object in store
                                              () => new ValidateLicenseActionDescriptor());
            var available = new State<LicenseState>(Available, // enough licenses for all demands
                                                     () => new AssignDemandLicenseActionDescriptor());
            // These five states take no descriptor, so they rely only on the transitions below.
            var changeInProgress = new State<LicenseState>(ChangeInProgress);
            var validationInPending = new State<LicenseState>(ValidationInProgress);
            var cancelling = new State<LicenseState>(Cancelling);
            var used = new State<LicenseState>(Used);
            var underCapacity = new State<LicenseState>(UnderCapacity);

            AddState(init);
            AddState(unused);
            AddState(available);
            AddState(changeInProgress);
            AddState(validationInPending);
            AddState(cancelling);
            AddState(used);
            AddState(underCapacity);

            // begin
            AddTransition(init, unused);

            // available
            AddTransition(unused, available);
            // From Unused a license can move to Available or to one of the three work states
            // (ChangeInProgress, ValidationInProgress, Cancelling). ValidationInProgress and
            // Cancelling can only return to Unused.
            AddTransition(unused, changeInProgress);
            AddTransition(unused, validationInPending);
            AddTransition(unused, cancelling);

            AddTransition(changeInProgress, unused);
            AddTransition(changeInProgress, available);

            AddTransition(used, changeInProgress);
            AddTransition(used, available);
            AddTransition(used, unused);
            // UnderCapacity is reachable only from Used, and no transition leaves it.
            AddTransition(used, underCapacity);

            AddTransition(validationInPending, unused);
            AddTransition(cancelling, unused);

            // Available is the only state with a transition into Used.
            AddTransition(available, used);
            AddTransition(available, changeInProgress);
            AddTransition(available, unused);

            AddStateConflictManager(new UsedToUnused());
        }

        protected override string StateDataDefinition => DataSchemaHelper.LicenseStateDataDefinitionName;

        protected override Guid TypeId => DataSchemaHelper.SPSAssetTypeLicenseId;
    }
}
