namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// How the service form of a service is handled when it is ordered.
    /// </summary>
    public enum ServiceFormMode
    {
        Default = 0,
        RawDataOnly = Default,
        CustomForm = 1,
        Individual = 2,
        AutomaticApprovalStep = 3,
        AutomaticEvaluationTimeout = 4
    }
}
