using Valnonex.Engines.Contracts.DataContracts;

namespace Valnonex.Engines
{
    /// <summary>
    /// What the engine controller calls on a worker, whatever its activation parameter type.
    /// </summary>
    public interface IWorkerEngine
    {
        void Activate(DTO activationParms);
    }
}
