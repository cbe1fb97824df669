namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Which catalogs (portfolios) a user may order from: none (all services, no catalog), the
    /// preferred one, the user's own (by audience), or any.
    /// </summary>
    public enum PortfolioSelectionMode : byte
    {
        NoPortfolios = 0,
        AllCatalogs = NoPortfolios,
        PreferredPortfolio = 1,
        UserPortfolios = 2,
        Multiple = UserPortfolios,
        Audience = UserPortfolios,
        UserPortfoliosOnly = UserPortfolios,
        AnyPortfolios = 3,
        AllPortfolios = AnyPortfolios
    }
}
