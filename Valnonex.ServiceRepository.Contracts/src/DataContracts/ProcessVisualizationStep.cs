namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// A numbered step of a visualization group (a pickup row): PickupValue is its number, which
    /// approval tasks and provisioning keep as their current step.
    /// </summary>
    public class ProcessVisualizationStep : WorkflowVisualStepInfo
    {
        public int PickupValue { get; set; }
    }
}
