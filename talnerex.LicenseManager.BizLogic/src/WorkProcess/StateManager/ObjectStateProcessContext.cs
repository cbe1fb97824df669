using System;
using talnerex.SPS.BizLayer.Services.Processes;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// Process context of a state activation. When TargetState is set, activating the object moves
	/// it to that state instead of running the action of its current state.
	/// </summary>
	public class ObjectStateProcessContext : ProcessContext
	{
		public ObjectStateProcessContext(string name, Guid processId, Guid objectId)
			: base(name, processId, objectId)
		{
		}

		public int? TargetState { get; set; }
	}
}
