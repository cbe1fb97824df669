namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// State of a workflow process instance (T(PLSLProcessInstanceClassBase).State) while it runs:
    /// a running instance, and a running instance that has reported an error. Same numbers as
    /// WFEngineWorkflowState.Open.
    /// </summary>
    public enum WorkflowProcessState
    {
        Active = 1,
        ActiveWithError = 2
    }
}
