namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Error type of an incident; the close helper returns null when none is set.
    /// </summary>
    public enum ActivityErrorType
    {
    }
}
