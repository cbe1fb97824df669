namespace talnerex.SPS.DataLayer.Entity
{
    /// <summary>
    /// Order type of a service booking (OrderType column); a new order installs the service (Valnonex.ServiceCatalog.Contracts.DataContracts.OrderType.Installation).
    /// </summary>
    public enum OrderType
    {
        NewOrder = 1
    }
}
