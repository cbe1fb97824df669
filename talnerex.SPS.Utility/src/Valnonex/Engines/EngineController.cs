using System;
using Valnonex.Engines.Contracts.DataContracts;

namespace Valnonex.Engines
{
    /// <summary>
    /// Hosts one kind of worker for the engine host: initializes the engine once, before the
    /// first activation, and creates a worker of <see cref="WorkerType"/> for each activation.
    /// </summary>
    public abstract class EngineController
    {
        private readonly object _sync = new object();
        private bool _initialized;

        protected abstract Type WorkerType { get; }

        /// <summary>
        /// Sets up what the workers need (data engine, services); runs once per controller. A
        /// failure leaves the controller uninitialized, so the next activation tries again.
        /// </summary>
        protected virtual void InitializeEngine()
        {
        }

        /// <summary>
        /// A new worker (workers may be internal types with a non-public constructor).
        /// </summary>
        public IWorkerEngine GetWorker()
        {
            EnsureInitialized();
            var workerType = WorkerType;
            if (workerType == null || !typeof(IWorkerEngine).IsAssignableFrom(workerType))
                throw new InvalidOperationException(GetType().FullName + ": the worker type is no worker engine.");
            return (IWorkerEngine)Activator.CreateInstance(workerType, true);
        }

        /// <summary>
        /// One scheduled run.
        /// </summary>
        public void Activate(DTO activationParms)
        {
            GetWorker().Activate(activationParms ?? new DTO());
        }

        private void EnsureInitialized()
        {
            lock (_sync)
            {
                if (_initialized)
                    return;
                InitializeEngine();
                _initialized = true;
            }
        }
    }
}
