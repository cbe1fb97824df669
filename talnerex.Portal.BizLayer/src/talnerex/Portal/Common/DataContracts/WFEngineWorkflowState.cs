namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// State of a workflow process instance (T(PLSLProcessInstanceClassBase).State) as the workflow
    /// engine writes it: created but not yet started, and open (running). Open is the same state as
    /// WorkflowProcessState.Active.
    /// </summary>
    public enum WFEngineWorkflowState
    {
        Created = 0,
        Open = WorkflowProcessState.Active
    }
}
