/*
 * Keeps a registry of state machines by type id and routes every state change through it.
 * SetStateFrom reads the stored state, settles conflicts through the machine, checks the
 * transition, writes, reports the transition and then runs the new state's action. An action may
 * set state again, so these calls nest. A per-thread depth counter stops a chain that never comes
 * to rest.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Services.Processes;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// Keeps the persisted state of objects whose type has a registered state machine. A state
	/// change is checked against the machine, written, reported to the machine, and then the
	/// action of the new state runs, which may change the state again.
	/// </summary>
	public class StateManager
	{
		/// <summary>
		/// _depth is checked before it is incremented, so 64 nested actions run (depths 0 to 63)
		/// and the 65th throws.
		/// </summary>
		private const int MaxActivationDepth = 64;

		// The shared instance has the licence management's state machines from its first use on.
		private static readonly Lazy<StateManager> _instance = new Lazy<StateManager>(
			() => talnerex.LicenseManager.BizLogic.Components.BizLogicStateManager.RegisterStateMachines(new StateManager()));

		/// <summary>
		/// Registering a type again replaces its machine; the lock guards registration against
		/// concurrent lookups.
		/// </summary>
		private readonly Dictionary<Guid, StateMachine> _machines = new Dictionary<Guid, StateMachine>();

		/// <summary>
		/// ThreadStatic keeps the depth per thread, so chains on other threads do not count, and
		/// every thread starts at 0.
		/// </summary>
		[ThreadStatic]
		private static int _depth;

		public StateManager()
			: this(new SpsObjectStateStore())
		{
		}

		/// <summary>
		/// The store is injectable; the default constructor uses the SPS data layer.
		/// </summary>
		public StateManager(IObjectStateStore store)
		{
			Store = store;
		}

		public static StateManager Instance
		{
			get { return _instance.Value; }
		}

		public IObjectStateStore Store { get; set; }

		public void RegisterStateMachine(StateMachine stateMachine)
		{
			lock (_machines)
			{
				_machines[stateMachine.ObjectTypeId] = stateMachine;
			}
		}

		public bool IsRegistered(Guid typeId)
		{
			return GetMachine(typeId) != null;
		}

		public ObjectStateInfo<TState, TReason> GetState<TState, TReason>(Guid typeId, Guid objectId)
		{
			return Typed<TState, TReason>(Store.Read(RequireMachine(typeId).DataDefinition, objectId));
		}

		public void SetState<TState, TReason>(Guid typeId, Guid objectId, TState state, TReason reason)
		{
			// A fresh context with a new process id wraps the change and is disposed afterwards,
			// so its process id is what gets written to SourceProcess.
			using (ProcessContext context = ProcessManager.Instance.CreateContext("Set state", Guid.NewGuid(), objectId))
			{
				SetState(context, typeId, objectId, state, reason);
			}
		}

		public void SetState<TState, TReason>(ProcessContext context, Guid typeId, Guid objectId, TState state, TReason reason)
		{
			// No expected state is passed, so no conflict check happens: the change always starts
			// from whatever is stored.
			SetStateFrom<TState, TReason>(context, typeId, objectId, null, ToInt(state), ToInt(reason));
		}

		/// <summary>
		/// Writes the state without checking the transition, without notifying the machine and
		/// without running the state's action.
		/// </summary>
		public void InitState<TState, TReason>(Guid typeId, Guid objectId, TState state, TReason reason)
		{
			// Guid.Empty is written as SourceProcess, so process-based activation queries never
			// pick this object up.
			Store.Write(RequireMachine(typeId).DataDefinition, objectId, ToInt(state), ToInt(reason), Guid.Empty);
		}

		public void InitState<TState, TReason>(ProcessContext context, Guid typeId, Guid objectId, TState state, TReason reason)
		{
			Store.Write(RequireMachine(typeId).DataDefinition, objectId, ToInt(state), ToInt(reason), context == null ? Guid.Empty : context.ProcessId);
		}

		/// <summary>
		/// Runs the action of the object's current state. A context with a target state moves the
		/// object there instead.
		/// </summary>
		public void ActivateState<TState, TReason>(Guid typeId, Guid objectId)
		{
			using (ProcessContext context = ProcessManager.Instance.CreateContext("Activate state", Guid.NewGuid(), objectId))
			{
				ActivateState<TState, TReason>(context, typeId, objectId);
			}
		}

		public void ActivateState<TState, TReason>(ProcessContext context, Guid typeId, Guid objectId)
		{
			StateMachine machine = GetMachine(typeId);
			if (machine == null)
			{
				return;
			}
			// An unregistered type or an object without state is ignored here, whereas SetState
			// throws for an unregistered type.
			ObjectStateInfo<int, int> current = Store.Read(machine.DataDefinition, objectId);
			if (current == null)
			{
				return;
			}
			ObjectStateProcessContext stateContext = context as ObjectStateProcessContext;
			if (stateContext != null && stateContext.TargetState.HasValue && stateContext.TargetState.Value != current.State)
			{
				int targetState = stateContext.TargetState.Value;
				// The target is cleared first so it applies once; a later activation with the same
				// context runs the current state's action instead.
				stateContext.TargetState = null;
				// The current reason is kept, and the move still goes through the transition
				// check.
				SetStateFrom<TState, TReason>(context, typeId, objectId, current.State, targetState, current.Reason);
				return;
			}
			RunAction(machine, context, typeId, objectId, current);
		}

		internal void SetStateFrom<TState, TReason>(ProcessContext context, Guid typeId, Guid objectId, int? expectedState, int state, int reason)
		{
			StateMachine machine = RequireMachine(typeId);
			ObjectReference obj = new ObjectReference(typeId, objectId);
			ObjectStateInfo<TState, TReason> current = Typed<TState, TReason>(Store.Read(machine.DataDefinition, objectId));
			ObjectStateInfo<TState, TReason> source = current;
			// A conflict exists only when a caller expected a state and a stored state differs
			// from it. A missing row skips the check.
			if (expectedState.HasValue && current != null && ToInt(current.State) != expectedState.Value)
			{
				// The object moved on while the action ran: only a conflict manager may let the
				// change go ahead.
				source = machine.ResolveConflict(obj, new ObjectStateInfo<TState, TReason>(FromInt<TState>(expectedState.Value), current.Reason), current);
				// With no conflict manager able to fix it, the change is dropped silently rather
				// than thrown.
				if (source == null)
				{
					return;
				}
			}
			// With no stored state the source is taken as the target, so CanTransit sees source ==
			// target and the first write is always allowed.
			int sourceState = source == null ? state : ToInt(source.State);
			if (!machine.CanTransit(sourceState, state))
			{
				throw new InvalidOperationException(string.Format("State change from {0} to {1} is not allowed for object {2} of type {3}.", sourceState, state, objectId, typeId));
			}
			// The write comes before the transition report, so OnTransitComplete and the action
			// both read the new state.
			Store.Write(machine.DataDefinition, objectId, state, reason, context == null ? Guid.Empty : context.ProcessId);
			ObjectStateInfo<TState, TReason> target = new ObjectStateInfo<TState, TReason>(FromInt<TState>(state), FromInt<TReason>(reason));
			machine.RaiseTransitComplete(new TransitEventArgs<TState, TReason>(obj, source, target));
			// Rewriting the same state, for example 3 → 3 with a new reason, reports the
			// transition but runs no action. A first write or a real change does run it.
			if (source == null || sourceState != state)
			{
				RunAction(machine, context, typeId, objectId, new ObjectStateInfo<int, int>(state, reason));
			}
		}

		private static ObjectStateInfo<TState, TReason> Typed<TState, TReason>(ObjectStateInfo<int, int> stored)
		{
			return stored == null ? null : new ObjectStateInfo<TState, TReason>(FromInt<TState>(stored.State), FromInt<TReason>(stored.Reason));
		}

		private void RunAction(StateMachine machine, ProcessContext context, Guid typeId, Guid objectId, ObjectStateInfo<int, int> state)
		{
			IObjectStateAction action = machine.CreateAction(state.State);
			if (action == null)
			{
				return;
			}
			// The limit is only checked when an action exists, so states without actions never
			// count toward the depth.
			if (_depth >= MaxActivationDepth)
			{
				throw new InvalidOperationException(string.Format("State activation of object {0} does not come to rest (state {1}).", objectId, state.State));
			}
			_depth++;
			try
			{
				action.Execute(new StateActivationContext(context), new ObjectReference(typeId, objectId), state.State, state.Reason);
			}
			finally
			{
				// Decrementing in finally keeps the thread's counter correct when an action
				// throws.
				_depth--;
			}
		}

		private StateMachine GetMachine(Guid typeId)
		{
			lock (_machines)
			{
				StateMachine machine;
				return _machines.TryGetValue(typeId, out machine) ? machine : null;
			}
		}

		private StateMachine RequireMachine(Guid typeId)
		{
			StateMachine machine = GetMachine(typeId);
			if (machine == null)
			{
				throw new InvalidOperationException(string.Format("No state machine is registered for type {0}.", typeId));
			}
			return machine;
		}

		internal static int ToInt<T>(T value)
		{
			// Enums convert through IConvertible; a value outside the int range throws
			// OverflowException.
			return Convert.ToInt32(value);
		}

		internal static T FromInt<T>(int value)
		{
			if (typeof(T).IsEnum)
			{
				// Enums need Enum.ToObject because Convert.ChangeType cannot produce an enum type
				// from an int.
				return (T)Enum.ToObject(typeof(T), value);
			}
			return (T)Convert.ChangeType(value, typeof(T));
		}
	}
}
