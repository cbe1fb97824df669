/*
 * Holds one registry of process contexts for the whole process, keyed by process id, with every
 * read and write made under a lock on that dictionary. CreateContext builds a ProcessContext and
 * registers it. Disposing the context calls UnregisterContext, and GetContext returns the live
 * context or null.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.BizLayer.Services.Processes
{
	/// <summary>
	/// Creates process contexts and keeps the ones running, so a process can be looked up by its id.
	/// </summary>
	public class ProcessManager
	{
		private static readonly ProcessManager _instance = new ProcessManager();

		private readonly Dictionary<Guid, ProcessContext> _contexts = new Dictionary<Guid, ProcessContext>();

		public static ProcessManager Instance
		{
			get { return _instance; }
		}

		public ProcessContext CreateContext(string name, Guid processId)
		{
			return CreateContext(name, processId, Guid.Empty);
		}

		public ProcessContext CreateContext(string name, Guid processId, Guid objectId)
		{
			ProcessContext context = new ProcessContext(name, processId, objectId);
			RegisterContext(context);
			return context;
		}

		public void RegisterContext(ProcessContext context)
		{
			lock (_contexts)
			{
				// A second context with the same process id replaces the first in the registry.
				_contexts[context.ProcessId] = context;
			}
		}

		public void UnregisterContext(ProcessContext context)
		{
			lock (_contexts)
			{
				ProcessContext registered;
				// The instance check stops a context that has already been replaced from removing
				// its successor when it is disposed.
				if (_contexts.TryGetValue(context.ProcessId, out registered) && registered == context)
				{
					_contexts.Remove(context.ProcessId);
				}
			}
		}

		public ProcessContext GetContext(Guid processId)
		{
			lock (_contexts)
			{
				ProcessContext context;
				return _contexts.TryGetValue(processId, out context) ? context : null;
			}
		}
	}
}
