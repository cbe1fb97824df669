using System;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// Runs the work of a state for one object; created fresh for every activation.
	/// </summary>
	public interface IObjectStateAction
	{
		void Execute(StateActivationContext context, ObjectReference obj, int state, int reason);
	}

	/// <summary>
	/// A state of a state machine, with the action run when an object enters or is activated in it.
	/// </summary>
	public class State<T>
	{
		private readonly Func<IObjectStateAction> _actionFactory;

		public State(T value)
			: this(value, null)
		{
		}

		public State(T value, Func<IObjectStateAction> actionFactory)
		{
			Value = value;
			_actionFactory = actionFactory;
		}

		public T Value { get; private set; }

		internal int Id
		{
			get { return Convert.ToInt32(Value); }
		}

		internal bool HasAction
		{
			get { return _actionFactory != null; }
		}

		internal IObjectStateAction CreateAction()
		{
			return _actionFactory == null ? null : _actionFactory();
		}
	}
}
