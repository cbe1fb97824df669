using System;
using talnerex.SPS.BizLayer.Services.Processes;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// What an activation runs in: the process context the state changes are written in.
	/// </summary>
	public class StateActivationContext
	{
		public StateActivationContext(ProcessContext processContext)
		{
			ProcessContext = processContext;
		}

		public ProcessContext ProcessContext { get; private set; }
	}

	public class ActivateStateEventArgs<TState, TReason> : EventArgs
	{
		public ActivateStateEventArgs(StateActivationContext context, ObjectReference obj, TState state, TReason reason)
		{
			Context = context;
			Object = obj;
			State = state;
			Reason = reason;
		}

		public StateActivationContext Context { get; private set; }

		public ObjectReference Object { get; private set; }

		/// <summary>The state being activated.</summary>
		public TState State { get; private set; }

		/// <summary>The reason stored with the state being activated.</summary>
		public TReason Reason { get; private set; }
	}

	public class TransitEventArgs<T, K> : EventArgs
	{
		public TransitEventArgs(ObjectReference obj, ObjectStateInfo<T, K> sourceStateInfo, ObjectStateInfo<T, K> targetStateInfo)
		{
			Object = obj;
			SourceStateInfo = sourceStateInfo;
			TargetStateInfo = targetStateInfo;
		}

		public ObjectReference Object { get; private set; }

		public ObjectStateInfo<T, K> SourceStateInfo { get; private set; }

		public ObjectStateInfo<T, K> TargetStateInfo { get; private set; }
	}

	/// <summary>
	/// An action was run for ExpectedState, but meanwhile the object moved to CurrentState.
	/// </summary>
	public class StateConflictEventArgs<TState, TReason> : EventArgs
	{
		public StateConflictEventArgs(ObjectReference obj, ObjectStateInfo<TState, TReason> expectedState, ObjectStateInfo<TState, TReason> currentState)
		{
			Object = obj;
			ExpectedState = expectedState;
			CurrentState = currentState;
		}

		public ObjectReference Object { get; private set; }

		public ObjectStateInfo<TState, TReason> ExpectedState { get; private set; }

		public ObjectStateInfo<TState, TReason> CurrentState { get; private set; }
	}

	/// <summary>
	/// Decides whether a state conflict may be fixed, and which state the change then starts from.
	/// </summary>
	public interface IStateConflictManager<TState, TReason>
	{
		bool CanFix(TState expected, TState current);

		ObjectStateInfo<TState, TReason> ResolveConflict(StateConflictEventArgs<TState, TReason> args);
	}
}
