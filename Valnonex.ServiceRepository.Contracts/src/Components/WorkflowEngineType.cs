namespace Valnonex.ServiceRepository.Contracts.Components
{
    /// <summary>
    /// Workflow Engine Type.
    /// </summary>
    public enum WorkflowEngineType
    {
        /// <summary>
        /// Use AppFabric Engine.
        /// </summary>
        AppFabric = 0,

        /// <summary>
        /// Use AppFabric Engine and Worker.
        /// </summary>
        AppFabricAndWorker = 1,

        /// <summary>
        /// Use Worker.
        /// </summary>
        Worker = 2
    }
}
