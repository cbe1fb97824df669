namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// A rate from 0 to 5; the portal parses other rates from their numbers. A denied order or
    /// booking is rated negative.
    /// </summary>
    public enum RatingItem
    {
        negative = 0
    }
}
