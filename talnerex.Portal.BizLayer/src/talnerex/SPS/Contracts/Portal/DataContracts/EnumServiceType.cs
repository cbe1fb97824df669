namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Type of a service (ServiceType pickup value): a logical service is the default.
    /// </summary>
    public enum EnumServiceType
    {
        Logical = 1
    }
}
