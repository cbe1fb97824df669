namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// The kind of a portal order, stored as the order's Type number.
    /// </summary>
    public enum OrderType
    {
    }
}
