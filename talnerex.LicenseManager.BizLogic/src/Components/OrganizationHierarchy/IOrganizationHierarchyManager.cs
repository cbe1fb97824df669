/*
 * Contract for tracking changes of organizational units and of locations.
 */
namespace talnerex.LicenseManager.BizLogic.Components.OrganizationHierarchy
{
	public interface IOrganizationHierarchyManager
	{
		void TrackOrgUnitsChanges();
		void TrackLocationsChanges();
	}
}
