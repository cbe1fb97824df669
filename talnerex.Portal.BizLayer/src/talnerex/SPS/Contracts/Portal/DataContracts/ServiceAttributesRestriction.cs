namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Restriction a service's ServiceType puts on the services combined with it; an unset type
    /// (0) restricts nothing.
    /// </summary>
    public enum ServiceAttributesRestriction
    {
        Ignored = 0
    }
}
