using System;
using System.Collections.Generic;
using Valnonex.Engines.Contracts.DataContracts;

namespace Valnonex.Engines
{
    /// <summary>
    /// A worker whose activations never overlap: runs of the same worker type in the process
    /// take turns, a second activation waits until the running one has finished.
    /// </summary>
    public abstract class SingletonWorkerEngine<T> : WorkerEngine<T> where T : DTO
    {
        private static readonly Dictionary<Type, object> _runLocks = new Dictionary<Type, object>();

        public sealed override void Activate(T activationParms)
        {
            lock (GetRunLock(GetType()))
            {
                ActivateCore(activationParms);
            }
        }

        protected abstract void ActivateCore(T activationParms);

        private static object GetRunLock(Type workerType)
        {
            lock (_runLocks)
            {
                object runLock;
                if (!_runLocks.TryGetValue(workerType, out runLock))
                {
                    runLock = new object();
                    _runLocks.Add(workerType, runLock);
                }
                return runLock;
            }
        }
    }
}
