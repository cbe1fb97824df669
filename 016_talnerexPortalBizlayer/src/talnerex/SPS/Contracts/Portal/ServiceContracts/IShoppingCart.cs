namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// The shopping cart contract ShoppingCartService is known by; no caller uses members through
    /// it (they go through ICatalogShoppingCart).
    /// </summary>
    public interface IShoppingCart
    {
    }
}
