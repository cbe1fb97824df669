using System;
using System.Collections.Generic;

namespace Valnonex.WorkProcess.Core.Components
{
    /// <summary>
    /// Hands out the ids of running business processes (objects touched by a process are marked
    /// with its id) and keeps them until the process unregisters.
    /// </summary>
    public static class ProcessSessionManager
    {
        private static readonly HashSet<Guid> _processes = new HashSet<Guid>();

        public static Guid RegisterProcess()
        {
            var processId = Guid.NewGuid();
            lock (_processes)
            {
                _processes.Add(processId);
            }
            return processId;
        }

        public static void UnregisterProcess(Guid processId)
        {
            lock (_processes)
            {
                _processes.Remove(processId);
            }
        }

        public static bool IsRegistered(Guid processId)
        {
            lock (_processes)
            {
                return _processes.Contains(processId);
            }
        }
    }
}
