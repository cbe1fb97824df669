namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// State of a catalog (portfolio), stored as int in its SPSCommonClassBase State column.
    /// </summary>
    public enum PortfolioState
    {
        Enabled = 1
    }
}
