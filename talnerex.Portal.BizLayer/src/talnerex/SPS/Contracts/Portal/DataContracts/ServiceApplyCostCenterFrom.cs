namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Where the cost center of a booking created by demand detection is taken from, as the
    /// service's ApplyCostCenterFrom value holds it.
    /// </summary>
    public enum ServiceApplyCostCenterFrom
    {
        Recipient = 10,
        Target = 20
    }
}
