namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// States (SPSCommonClassBase.State) of a task; a cancelled task (10024, as the workflow activities
    /// read it) no longer counts for its bookings.
    /// </summary>
    public enum enumTaskState
    {
        Cancelled = 10024
    }
}
