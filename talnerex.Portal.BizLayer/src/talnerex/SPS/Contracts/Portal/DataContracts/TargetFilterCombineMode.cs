namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// How a service's technical target filter is used together with the global one
    /// (TechnicalTargetFilterCombineMode of the service).
    /// </summary>
    public enum TargetFilterCombineMode
    {
        ReplaceGlobalFilter = 0,
        CombineFiltersWithAnd = 1,
        CombineFiltersWithOr = 2
    }
}
