/*
 * Contract for enabling and disabling the tenants described by a MultiTenancyInfo.
 */
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.MultiTenancy
{
	public interface IMultiTenancyManager
	{
		void EnableTenants(MultiTenancyInfo tenancyInfo);
		void DisableTenants(MultiTenancyInfo tenancyInfo);
	}
}
