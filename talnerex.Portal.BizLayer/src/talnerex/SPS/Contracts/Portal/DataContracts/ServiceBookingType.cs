namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Order type of a booking (OrderType column): a booking the user requested installs the service.
    /// </summary>
    public enum ServiceBookingType
    {
        UserRequest = Valnonex.ServiceCatalog.Contracts.DataContracts.OrderType.Installation
    }
}
