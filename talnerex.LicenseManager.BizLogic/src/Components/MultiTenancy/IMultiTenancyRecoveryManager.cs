/*
 * Contract with two recovery operations: re-enabling tenants and cleaning up.
 */
namespace talnerex.LicenseManager.BizLogic.Components.MultiTenancy
{
	public interface IMultiTenancyRecoveryManager
	{
		void ReEnableTenants();
		void CleanUp();
	}
}
