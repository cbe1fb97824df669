namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// How missing bookings of a service are detected (the service's UsageDetectionMode):
    /// automatically by the scheduled run, on demand, or by the service's custom rule.
    /// </summary>
    public enum DemandDetectionType
    {
        None = 0,
        Automatic = 1,
        Manual = 2,
        Custom = 3
    }
}
