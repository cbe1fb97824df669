/*
 * Flags telling what a demand deletion relates to; Demand is zero.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	[Flags]
	public enum DeleteContext
	{
		Demand = 0,
		Software = 1,
		Target = 2
	}
}
