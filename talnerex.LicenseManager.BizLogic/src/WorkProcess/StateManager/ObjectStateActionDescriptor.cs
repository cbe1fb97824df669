using System;
using talnerex.SPS.BizLayer.Services.Processes;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// Base of the state actions: Run does the work of the state and sets the next state.
	/// </summary>
	public abstract class ObjectStateActionDescriptor<TState, TReason> : IObjectStateAction
	{
		private int _activatedState;

		protected ObjectStateActionDescriptor(StateManager stateManager)
		{
			Manager = stateManager;
		}

		protected StateManager Manager { get; private set; }

		/// <summary>The object the action runs for.</summary>
		protected Guid ObjectId { get; private set; }

		protected Guid TypeId { get; private set; }

		protected abstract void Run(ActivateStateEventArgs<TState, TReason> e);

		/// <summary>
		/// Moves the object on from the state this action was activated for.
		/// </summary>
		protected void SetState(ProcessContext context, TState state, TReason reason)
		{
			Manager.SetStateFrom<TState, TReason>(context, TypeId, ObjectId, _activatedState, StateManager.ToInt(state), StateManager.ToInt(reason));
		}

		void IObjectStateAction.Execute(StateActivationContext context, ObjectReference obj, int state, int reason)
		{
			ObjectId = obj.ObjectId;
			TypeId = obj.TypeId;
			_activatedState = state;
			Run(new ActivateStateEventArgs<TState, TReason>(context, obj, StateManager.FromInt<TState>(state), StateManager.FromInt<TReason>(reason)));
		}
	}
}
