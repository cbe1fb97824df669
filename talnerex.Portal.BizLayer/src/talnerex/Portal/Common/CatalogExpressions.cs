using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.Common.DataContracts;

namespace talnerex.Portal.Common
{
    /// <summary>
    /// ASQL conditions of the service catalog: which catalogs (portfolios) a user is in the
    /// audience of, which services a user may order from them, and the text search over services.
    /// A portfolio is open to everybody when IsUnrestricted is set; otherwise its audience is the
    /// users, org units, locations, cost centers and roles it is authorized for.
    /// </summary>
    public static class CatalogExpressions
    {
        /// <summary>
        /// Weight of a search hit in a service attribute (a hit in the name counts most).
        /// </summary>
        public enum SearchAttributesPriority
        {
            Tags = 1,
            Description = 2,
            Name = 4
        }

        /// <summary>
        /// Condition on SPSPortfolioClassBase: the portfolios whose audience holds the user
        /// (through the user's org unit, location, cost center or roles, and, when checkUsers is
        /// set, directly). No user gives every portfolio.
        /// </summary>
        public static string GetPortfolioAudienceWhereClause(Guid userId, bool checkUsers)
        {
            return GetPortfolioAudienceWhereClause(userId, Guid.Empty, Guid.Empty, Guid.Empty, checkUsers);
        }

        /// <summary>
        /// Like the user form, with a location, org unit and role given directly as well. With
        /// nothing given every portfolio matches.
        /// </summary>
        public static string GetPortfolioAudienceWhereClause(Guid userId, Guid locationId, Guid orgUnitId, Guid roleId, bool checkUsers)
        {
            if (userId == Guid.Empty && locationId == Guid.Empty && orgUnitId == Guid.Empty && roleId == Guid.Empty)
            {
                return "1 = 1";
            }

            var conditions = new List<string> { "IsUnrestricted = 1" };
            if (userId != Guid.Empty)
            {
                if (checkUsers)
                {
                    conditions.Add($"AuthorizedUsers.ID = '{userId}'");
                }
                conditions.Add($"AuthorizedOrgUnits.ID IN SubQuery(SPSUserClassBase AS U, U.T(SPSCommonClassBase).OU, U.ID = '{userId}')");
                conditions.Add($"AuthorizedLocations.ID IN SubQuery(SPSUserClassBase AS U, U.T(SPSCommonClassBase).Location, U.ID = '{userId}')");
                conditions.Add($"AuthorizedCostCenters.ID IN SubQuery(SPSUserClassBase AS U, U.T(SPSCommonClassBase).CostCenter, U.ID = '{userId}')");
                conditions.Add($"AuthorizedRoles.ID IN SubQuery(SPSUserClassBase AS U, U.MemberOf, U.ID = '{userId}')");
            }
            if (locationId != Guid.Empty)
            {
                conditions.Add($"AuthorizedLocations.ID = '{locationId}'");
            }
            if (orgUnitId != Guid.Empty)
            {
                conditions.Add($"AuthorizedOrgUnits.ID = '{orgUnitId}'");
            }
            if (roleId != Guid.Empty)
            {
                conditions.Add($"AuthorizedRoles.ID = '{roleId}'");
            }
            return "(" + string.Join(" OR ", conditions) + ")";
        }

        /// <summary>
        /// Condition on the services (SPSArticleClassBase): the services a top-level, visible item
        /// of a portfolio in the user's audience offers, of the given portfolio only when one is
        /// given.
        /// </summary>
        public static string GetServicesBasicWhereExpression(Guid userId, Guid portfolioId)
        {
            string portfolioCondition = portfolioId != Guid.Empty
                ? $"portArt.T(SPSPortfolioClassBase).ID = '{portfolioId}'"
                : $"portArt.T(SPSPortfolioClassBase)[{GetPortfolioAudienceWhereClause(userId, true)}]";
            return ServiceInPortfolioItem(portfolioCondition);
        }

        /// <summary>
        /// Condition on the services: offered by the selected catalog, or else by one of the
        /// allowed catalogs. With no catalog at all the services are open only when the catalog
        /// selection mode uses no catalogs.
        /// </summary>
        public static string GetServicesBasicWhereExpression(Guid[] allowedCatalogs, Guid selectedCatalog, int catalogSelectionMode)
        {
            Guid[] catalogs = selectedCatalog != Guid.Empty ? new[] { selectedCatalog } : (allowedCatalogs ?? new Guid[0]);
            if (catalogs.Length == 0)
            {
                return catalogSelectionMode == (int)PortfolioSelectionMode.AllCatalogs ? "1 = 1" : "1 = 0";
            }
            return ServiceInPortfolioItem("portArt.T(SPSPortfolioClassBase).ID IN (" + string.Join(", ", catalogs.Select(id => $"'{id}'")) + ")");
        }

        /// <summary>
        /// Condition on the services: the text is found in the portal name (or name), the portal
        /// description (or description) or the tags. Empty text gives null.
        /// </summary>
        public static string GetServicesSearchExpression(string searchCriteria)
        {
            if (string.IsNullOrWhiteSpace(searchCriteria))
            {
                return null;
            }
            string criteria = searchCriteria.Replace("'", "''");
            return $"(ISNULL(SSPName, Name) LIKE '%{criteria}%' OR ISNULL(SSPDescription, Description) LIKE '%{criteria}%' OR Tags LIKE '%{criteria}%')";
        }

        /// <summary>
        /// Column (named columnName) of a services query: how many services the recipient uses
        /// (installed bookings, see WorkplaceExpressions) that exclude the service or that it excludes.
        /// </summary>
        public static string ExpressionToSelectServiceExludingServicesCount(string columnName, Guid recipient)
        {
            return string.Format("SUBQUERY(SVCServiceBookingClassBase AS exb, COUNT(exb.*), {0} AND (exb.Service.ExcludedServices.ID = base.ID OR exb.Service.ExcludingServices.ID = base.ID)) AS {1}",
                DataExpressions.WorkplaceExpressions.BasicServiceBookingWhereExpression("exb", recipient), columnName);
        }

        private static string ServiceInPortfolioItem(string portfolioCondition)
        {
            return "EXISTS(SubQuery(SVCPortfolioClassServiceItem as portArt, portArt.ID, base.ID = portArt.Service AND portArt.Parent IS NULL AND portArt.Visible = 1 AND " + portfolioCondition + "))";
        }
    }
}
