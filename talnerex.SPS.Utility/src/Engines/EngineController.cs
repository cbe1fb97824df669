using System;
using talnerex.SPS.BizLayer.Engines;

namespace talnerex.SPS.Engines
{
    /// <summary>
    /// Hosts one kind of worker: creates it (once, if shared) and activates it for the engine host.
    /// </summary>
    public abstract class EngineController
    {
        private readonly object _sync = new object();
        private EngineWorker _sharedWorker;
        private bool _initialized;

        protected abstract Type WorkerType { get; }

        [Obsolete]
        protected virtual bool NeedDatalayer => false;

        protected virtual bool RequiresDataContext => false;

        /// <summary>
        /// true: every call goes to one worker instance; false: a new worker per call.
        /// </summary>
        protected virtual bool UseSharedWorker => false;

        protected virtual void InitializeEngine()
        {
        }

        internal Type HostedWorkerType => WorkerType;

        public EngineWorker GetWorker()
        {
            lock (_sync)
            {
                if (!_initialized)
                {
#pragma warning disable 612
                    // An engine that needs the data layer gets the data engine set up before its first run.
                    if (NeedDatalayer || RequiresDataContext)
                        BusinessInitializer.IniServiceFramework();
#pragma warning restore 612
                    InitializeEngine();
                    _initialized = true;
                }
                if (!UseSharedWorker)
                    return (EngineWorker)Activator.CreateInstance(WorkerType, true);
                return _sharedWorker ?? (_sharedWorker = (EngineWorker)Activator.CreateInstance(WorkerType, true));
            }
        }

        /// <summary>
        /// One scheduled run.
        /// </summary>
        public void Activate(DTO activationParms)
        {
            GetWorker().Activate(activationParms ?? new DTO());
        }
    }
}
