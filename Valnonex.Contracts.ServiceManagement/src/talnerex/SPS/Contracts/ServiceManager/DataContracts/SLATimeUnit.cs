namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Unit of an SLA reaction/solution time or a delivery time, stored as int in the
    /// *TimeUnit columns (pickup SVCServiceLevelAgreementPickupTimeUnit; 0 means not set).
    /// </summary>
    public enum SLATimeUnit
    {
        Minutes = 1,
        Hours = 2,
        Days = 3
    }
}
