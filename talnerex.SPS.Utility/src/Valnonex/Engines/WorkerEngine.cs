using Valnonex.Engines.Contracts.DataContracts;

namespace Valnonex.Engines
{
    /// <summary>
    /// A worker run by an <see cref="EngineController"/>: the host calls <see cref="Activate(T)"/>
    /// once per scheduled run. Workers also serve the service interfaces they implement.
    /// </summary>
    public abstract class WorkerEngine<T> : IWorkerEngine where T : DTO
    {
        public abstract void Activate(T activationParms);

        void IWorkerEngine.Activate(DTO activationParms)
        {
            Activate((T)activationParms);
        }
    }
}
