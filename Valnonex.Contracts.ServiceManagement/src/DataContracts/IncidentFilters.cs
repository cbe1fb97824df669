/*
 * Holds two where-clause strings, one for assets and one for services.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class IncidentFilters
{
    public string AssetWhere { get; set; }
    public string ServicesWhere { get; set; }
}
