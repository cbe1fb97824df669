namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// What copying a catalog does with the custom prices of its items: CopyAsIs keeps the amounts
    /// and relabels their currency, Recalculate converts them by the exchange rate, Cleanup clears
    /// them. The copy wizard lists the names and preselects NewCurrency.
    /// </summary>
    public enum CustomPriceCopyMode
    {
        NewCurrency,
        CopyAsIs,
        Recalculate,
        Cleanup
    }
}
