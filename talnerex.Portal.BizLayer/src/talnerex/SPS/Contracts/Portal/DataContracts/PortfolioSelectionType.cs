namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Values of the service catalog setting AllowPortfolioSelection (an int; values of PortfolioSelectionMode).
    /// </summary>
    public static class PortfolioSelectionType
    {
        public const int OnlyAssignedUserPortfolios = (int)talnerex.Portal.Common.DataContracts.PortfolioSelectionMode.UserPortfolios;
    }
}
