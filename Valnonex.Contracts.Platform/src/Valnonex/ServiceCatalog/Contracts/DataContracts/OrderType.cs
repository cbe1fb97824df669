namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// The kind of a portal order, stored as the order's Type number.
    /// </summary>
    public enum OrderType
    {
        Unknown = 0,
        NewOrder = Unknown,
        Installation = 1,
        /// <summary>The workplace search's name: a booking ordered once, by an installation order.</summary>
        OneTime = Installation,
        Unstallation = 2,
        Uninstall = Unstallation,
        Uninstallation = Unstallation,
        Repair = 3,
        Rebook = 4,
        FaultyInstallation = Rebook
    }
}
