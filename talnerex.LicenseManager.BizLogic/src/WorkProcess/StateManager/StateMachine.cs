using System;
using System.Collections.Generic;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// The states of one object type, the allowed transitions between them and the conflict
	/// managers. States the machine does not list are managed outside it: moves from or to them
	/// are not checked.
	/// </summary>
	public abstract class StateMachine
	{
		private readonly Dictionary<int, object> _states = new Dictionary<int, object>();

		private readonly Dictionary<int, Func<IObjectStateAction>> _actions = new Dictionary<int, Func<IObjectStateAction>>();

		private readonly HashSet<KeyValuePair<int, int>> _transitions = new HashSet<KeyValuePair<int, int>>();

		private readonly List<object> _conflictManagers = new List<object>();

		/// <summary>Name of the data definition (class) holding the State and Reason columns.</summary>
		protected abstract string StateDataDefinition { get; }

		protected abstract Guid TypeId { get; }

		internal string DataDefinition
		{
			get { return StateDataDefinition; }
		}

		internal Guid ObjectTypeId
		{
			get { return TypeId; }
		}

		protected void AddState<T>(State<T> state)
		{
			_states[state.Id] = state;
			_actions[state.Id] = state.HasAction ? (Func<IObjectStateAction>)state.CreateAction : null;
		}

		protected void AddTransition<T>(State<T> source, State<T> target)
		{
			_transitions.Add(new KeyValuePair<int, int>(source.Id, target.Id));
		}

		protected void AddStateConflictManager<TState, TReason>(IStateConflictManager<TState, TReason> conflictManager)
		{
			_conflictManagers.Add(conflictManager);
		}

		/// <summary>
		/// Called after a state change was written.
		/// </summary>
		protected virtual void OnTransitComplete<T, K>(TransitEventArgs<T, K> args)
		{
		}

		internal bool IsKnownState(int state)
		{
			return _states.ContainsKey(state);
		}

		internal bool CanTransit(int source, int target)
		{
			if (source == target || !IsKnownState(source) || !IsKnownState(target))
			{
				return true;
			}
			return _transitions.Contains(new KeyValuePair<int, int>(source, target));
		}

		internal IObjectStateAction CreateAction(int state)
		{
			Func<IObjectStateAction> factory;
			return _actions.TryGetValue(state, out factory) && factory != null ? factory() : null;
		}

		internal ObjectStateInfo<TState, TReason> ResolveConflict<TState, TReason>(ObjectReference obj, ObjectStateInfo<TState, TReason> expected, ObjectStateInfo<TState, TReason> current)
		{
			foreach (object manager in _conflictManagers)
			{
				IStateConflictManager<TState, TReason> conflictManager = manager as IStateConflictManager<TState, TReason>;
				if (conflictManager != null && conflictManager.CanFix(expected.State, current.State))
				{
					return conflictManager.ResolveConflict(new StateConflictEventArgs<TState, TReason>(obj, expected, current));
				}
			}
			return null;
		}

		internal void RaiseTransitComplete<T, K>(TransitEventArgs<T, K> args)
		{
			OnTransitComplete(args);
		}
	}
}
