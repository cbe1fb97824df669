namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// The self-service order facade as the dialogs and wizards resolve it (RecalculateOrder,
    /// GetOrderBookingsInfo, ...): the portal order operations of ICatalogOrderService, served by
    /// the same OrderService.
    /// </summary>
    public interface ISelfServiceOrder : ICatalogOrderService
    {
    }
}
