namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// What a cost calculation reads of a service: its price, how it is paid, and the catalog
    /// (whose currency the price is in once the price was adjusted to it).
    /// </summary>
    public interface IServiceCostInfo
    {
        CatalogInfo Catalog { get; set; }

        bool PriceAdjusted { get; set; }

        decimal Price { get; set; }

        PaymentMethod PaymentMethod { get; set; }

        PaymentCycle PaymentCycle { get; set; }
    }
}
