namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// How a service is priced inside a combined service (SPSArticleGroupClassArticle.PriceType, a
    /// value of ServicePriceType): Free costs nothing in the set, Fixed is charged at the service's
    /// own amount and payment method.
    /// </summary>
    public enum AccountingPriceType
    {
        Free = ServicePriceType.Free,
        Fixed = ServicePriceType.Price
    }
}
