/*
 * Picks the demand manager subclass for a relocation context: Installation and Target each get
 * their own manager built over the given ids, and any other context throws ArgumentException.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy
{
	internal static class MultiTenancyDemandManagerResolver
	{
		public static MultiTenancyDemandManager Resolve(RelocateContext context, Guid[] entityObjIds)
		{
			switch (context)
			{
				case RelocateContext.Installation:
					return new MultiTenancyInstallationDemandManager(entityObjIds);

				case RelocateContext.Target:
					return new MultiTenancyTargetDemandManager(entityObjIds);

			}

			throw new ArgumentException($"No {typeof(MultiTenancyDemandManager).Name} implementation found for relocation context {context}");
		}
	}
}
