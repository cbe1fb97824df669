/*
 * Exercises StateManager with a small state machine over the enums S and R, an in-memory store and
 * two action descriptors. Each test writes a start state into MemoryStore, then builds and
 * registers a Machine. It then calls ActivateState, SetState or InitState and reads the result
 * back with GetState, while the machine records each completed transition. Activation follows
 * actions: Init's action moves to Valid or Invalid, and Valid's optional action moves on to Done,
 * so a run stops at the first state without an action. ValidateAction's static Passes and
 * Meanwhile are shared by all tests, so each test that depends on them sets them first.
 */
using System;
using System.Collections.Generic;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.SPS.BizLayer.Services.Processes;
using Xunit;

namespace talnerex.LicenseManager.BizLogic.Tests
{
    public class StateManagerTests
    {
        /// <summary>
        /// Outside is never added to the machine, so it stands for a state the machine does not
        /// know.
        /// </summary>
        public enum S { Init, Valid, Invalid, Done, Outside }

        public enum R { None, Checked, Failed }

        /// <summary>
        /// Keeps one row per object id; dataDefinition and processId are ignored. ServiceTests
        /// reuses this store.
        /// </summary>
        internal class MemoryStore : IObjectStateStore
        {
            public readonly Dictionary<Guid, ObjectStateInfo<int, int>> Rows = new Dictionary<Guid, ObjectStateInfo<int, int>>();

            public ObjectStateInfo<int, int> Read(string dataDefinition, Guid objectId)
            {
                ObjectStateInfo<int, int> row;
                // An unknown id reads as null.
                return Rows.TryGetValue(objectId, out row) ? row : null;
            }

            public void Write(string dataDefinition, Guid objectId, int state, int reason, Guid processId)
            {
                // Each write replaces the whole row.
                Rows[objectId] = new ObjectStateInfo<int, int>(state, reason);
            }
        }

        // Init validates: to Valid when the flag says so, else to Invalid.
        private class ValidateAction : ObjectStateActionDescriptor<S, R>
        {
            public static bool Passes = true;
            /// <summary>
            /// Runs before the action sets its state and gets the object id, so a test can change
            /// the stored state while the action runs.
            /// </summary>
            public static Action<Guid> Meanwhile;

            public ValidateAction(StateManager manager) : base(manager) { }

            protected override void Run(ActivateStateEventArgs<S, R> e)
            {
                Meanwhile?.Invoke(e.Object.ObjectId);
                // Passes picks the pair: Valid with Checked, or Invalid with Failed.
                SetState(e.Context.ProcessContext, Passes ? S.Valid : S.Invalid, Passes ? R.Checked : R.Failed);
            }
        }

        private class FinishAction : ObjectStateActionDescriptor<S, R>
        {
            public FinishAction(StateManager manager) : base(manager) { }

            protected override void Run(ActivateStateEventArgs<S, R> e)
            {
                // Moves to Done and keeps the reason the activation came with.
                SetState(e.Context.ProcessContext, S.Done, e.Reason);
            }
        }

        private class Machine : StateMachine
        {
            /// <summary>
            /// New per test run; used both for registration and for every manager call.
            /// </summary>
            public static readonly Guid Type = Guid.NewGuid();
            public readonly List<string> Transits = new List<string>();

            public Machine(StateManager manager, bool withValidAction)
            {
                var init = new State<S>(S.Init, () => new ValidateAction(manager));
                // Without FinishAction, Valid has no action, so activation stops there.
                var valid = withValidAction ? new State<S>(S.Valid, () => new FinishAction(manager)) : new State<S>(S.Valid);
                var invalid = new State<S>(S.Invalid);
                var done = new State<S>(S.Done);
                AddState(init);
                AddState(valid);
                AddState(invalid);
                AddState(done);
                // The allowed moves are Init to Valid, Init to Invalid and Valid to Done; any
                // other move between known states, such as Invalid to Done, is refused.
                AddTransition(init, valid);
                AddTransition(init, invalid);
                AddTransition(valid, done);
            }

            protected override string StateDataDefinition => "TestState";

            protected override Guid TypeId => Type;

            /// <summary>
            /// Runs after each completed transition and records it as "Source&gt;Target".
            /// </summary>
            protected override void OnTransitComplete<T, K>(TransitEventArgs<T, K> args)
            {
                Transits.Add(args.SourceStateInfo.State + ">" + args.TargetStateInfo.State);
            }
        }

        /// <summary>
        /// The machine's actions get the same manager the machine is registered with, so their
        /// SetState calls go through it.
        /// </summary>
        private static StateManager Create(MemoryStore store, bool withValidAction, out Machine machine)
        {
            var manager = new StateManager(store);
            machine = new Machine(manager, withValidAction);
            manager.RegisterStateMachine(machine);
            return manager;
        }

        [Theory]
        [InlineData(true, true, S.Done, "Init>Valid,Valid>Done")]
        [InlineData(true, false, S.Valid, "Init>Valid")]
        [InlineData(false, true, S.Invalid, "Init>Invalid")]
        public void Activation_runs_the_actions_until_a_state_without_action(bool passes, bool withValidAction, S expected, string transits)
        {
            var store = new MemoryStore();
            var id = Guid.NewGuid();
            store.Write("TestState", id, (int)S.Init, (int)R.None, Guid.Empty);
            ValidateAction.Passes = passes;
            Machine machine;
            var manager = Create(store, withValidAction, out machine);

            manager.ActivateState<S, R>(Machine.Type, id);

            Assert.Equal(expected, manager.GetState<S, R>(Machine.Type, id).State);
            Assert.Equal(transits, string.Join(",", machine.Transits));
        }

        [Fact]
        public void A_transition_the_machine_does_not_allow_is_refused()
        {
            var store = new MemoryStore();
            var id = Guid.NewGuid();
            store.Write("TestState", id, (int)S.Invalid, (int)R.Failed, Guid.Empty);
            Machine machine;
            var manager = Create(store, false, out machine);

            // Invalid to Done is not a transition, so it throws and the stored state stays
            // Invalid.
            Assert.Throws<InvalidOperationException>(() => manager.SetState(Machine.Type, id, S.Done, R.Checked));
            Assert.Equal(S.Invalid, manager.GetState<S, R>(Machine.Type, id).State);

            // A state the machine does not know is managed outside it and may be set.
            manager.SetState(Machine.Type, id, S.Outside, R.None);
            Assert.Equal(S.Outside, manager.GetState<S, R>(Machine.Type, id).State);
        }

        [Fact]
        public void A_target_state_in_the_context_replaces_the_current_state_action()
        {
            var store = new MemoryStore();
            var id = Guid.NewGuid();
            store.Write("TestState", id, (int)S.Init, (int)R.None, Guid.Empty);
            ValidateAction.Passes = true;
            Machine machine;
            var manager = Create(store, false, out machine);

            // The context's target state Invalid wins over the Valid that ValidateAction would set
            // with Passes true; disposing the context closes it.
            using (var context = new ObjectStateProcessContext("test", Guid.NewGuid(), id) { TargetState = (int)S.Invalid })
            {
                manager.ActivateState<S, R>(context, Machine.Type, id);
            }

            Assert.Equal(S.Invalid, manager.GetState<S, R>(Machine.Type, id).State);
        }

        [Fact]
        public void A_change_from_a_state_the_object_has_left_meanwhile_is_dropped()
        {
            var store = new MemoryStore();
            var id = Guid.NewGuid();
            store.Write("TestState", id, (int)S.Init, (int)R.None, Guid.Empty);
            ValidateAction.Passes = true;
            // The hook writes Done while ValidateAction runs, so its change from Init is dropped:
            // the state stays Done and no transition is recorded.
            ValidateAction.Meanwhile = objectId => store.Write("TestState", objectId, (int)S.Done, (int)R.None, Guid.Empty);
            Machine machine;
            var manager = Create(store, true, out machine);
            try
            {
                manager.ActivateState<S, R>(Machine.Type, id);
            }
            finally
            {
                // Cleared even on failure, so other tests never run the hook.
                ValidateAction.Meanwhile = null;
            }

            Assert.Equal(S.Done, manager.GetState<S, R>(Machine.Type, id).State);
            Assert.Empty(machine.Transits);
        }

        [Fact]
        public void Initialising_a_state_neither_checks_nor_activates()
        {
            var store = new MemoryStore();
            var id = Guid.NewGuid();
            store.Write("TestState", id, (int)S.Valid, (int)R.Checked, Guid.Empty);
            Machine machine;
            var manager = Create(store, true, out machine);

            // Writes Init over Valid although Valid to Init is no transition, and runs no action.
            manager.InitState(Machine.Type, id, S.Init, R.None);

            Assert.Equal(S.Init, manager.GetState<S, R>(Machine.Type, id).State);
            Assert.Empty(machine.Transits);
        }
    }
}
