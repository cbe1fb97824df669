/*
 * Flags that choose which object kinds recovery covers: demands, licenses, software and targets.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
	[Flags]
	public enum RecoveryTarget
	{
		Demands = 0x1,
		Licenses = 0x2,
		Software = 0x4,
		Targets = 0x8
	}
}
