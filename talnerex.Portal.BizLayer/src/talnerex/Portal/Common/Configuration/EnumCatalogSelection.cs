using talnerex.Portal.Common.DataContracts;

namespace talnerex.Portal.Common.Configuration
{
    /// <summary>
    /// How the order recipient panel offers catalogs (portfolios), as the service catalog setting
    /// AllowPortfolioSelection holds it (values of PortfolioSelectionMode): Hidden offers none,
    /// Mandatory the catalogs of the recipient's audience, GlobalViewOnly the global catalogs for
    /// every recipient.
    /// </summary>
    public enum EnumCatalogSelection
    {
        Hidden = PortfolioSelectionMode.NoPortfolios,
        Mandatory = PortfolioSelectionMode.UserPortfolios,
        GlobalViewOnly = PortfolioSelectionMode.AnyPortfolios
    }
}
