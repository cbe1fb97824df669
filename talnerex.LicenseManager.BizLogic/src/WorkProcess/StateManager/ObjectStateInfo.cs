using System;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// A state and the reason the object is in it.
	/// </summary>
	public class ObjectStateInfo<TState, TReason>
	{
		public ObjectStateInfo(TState state, TReason reason)
		{
			State = state;
			Reason = reason;
		}

		public TState State { get; private set; }

		public TReason Reason { get; private set; }

		public override string ToString()
		{
			return string.Format("{0} ({1})", State, Reason);
		}
	}

	/// <summary>
	/// The object a state belongs to.
	/// </summary>
	public class ObjectReference
	{
		public ObjectReference(Guid typeId, Guid objectId)
		{
			TypeId = typeId;
			ObjectId = objectId;
		}

		public Guid TypeId { get; private set; }

		public Guid ObjectId { get; private set; }
	}
}
