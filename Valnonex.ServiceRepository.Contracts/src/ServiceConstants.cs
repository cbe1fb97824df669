namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// Represents known workflow names as constants to avoid typos
    /// </summary>
    public static class ServiceConstants
    {
        /// <summary>
        /// Variable name for the component id. Changing it breaks any lookup by this name.
        /// </summary>
        public const string WorkflowVariableNameComponentId = "_m42WorkflowComponentId";
    }
}
