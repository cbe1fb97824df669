using System;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.BizLayer.Services.Processes
{
	/// <summary>
	/// A named business process run on one object: carries the process id and opens the
	/// transaction scopes the process writes in.
	/// </summary>
	public class ProcessContext : IDisposable
	{
		public ProcessContext(string name, Guid processId, Guid objectId)
		{
			Name = name;
			ProcessId = processId;
			ObjectId = objectId;
		}

		public string Name { get; private set; }

		public Guid ProcessId { get; private set; }

		public Guid ObjectId { get; private set; }

		public bool IsDisposed { get; private set; }

		public SPSTransactionScope CreateTransactionScope()
		{
			return new SPSTransactionScope();
		}

		public override string ToString()
		{
			return string.Format("{0} ({1}, {2})", Name, ProcessId, ObjectId);
		}

		public virtual void Dispose()
		{
			if (!IsDisposed)
			{
				IsDisposed = true;
				ProcessManager.Instance.UnregisterContext(this);
			}
		}
	}
}
