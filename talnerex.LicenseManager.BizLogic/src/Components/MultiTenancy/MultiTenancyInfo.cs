/*
 * Holds the tenant object IDs passed to the multi-tenancy manager; the property reads and replaces
 * the stored array reference.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.MultiTenancy
{
	public class MultiTenancyInfo
	{
		private Guid[] _tenantObjIds;

		public MultiTenancyInfo(Guid[] tenantObjIds)
		{
			this._tenantObjIds = tenantObjIds;
		}

		public Guid[] TenantObjIds
		{
			get
			{
				return this._tenantObjIds;
			}
			set
			{
				this._tenantObjIds = value;
			}
		}
	}
}
