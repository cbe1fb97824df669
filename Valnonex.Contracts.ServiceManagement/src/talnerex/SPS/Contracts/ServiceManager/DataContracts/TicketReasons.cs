namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Reason (SPSCommonClassBase.Reason) of a closed ticket.
    /// </summary>
    public enum CloseReason
    {
        Completed = 401
    }

    /// <summary>
    /// Reason (SPSCommonClassBase.Reason) of a paused ticket.
    /// </summary>
    public enum PauseReason
    {
        WaitingForUser = 301
    }
}
