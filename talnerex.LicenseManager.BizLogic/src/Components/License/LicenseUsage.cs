using System;

namespace talnerex.LicenseManager.BizLogic.Components.License
{
	/// <summary>
	/// Flags that describes state 
	/// </summary>
	[Flags]
	public enum LicenseUsage
	{
		/// <summary>
		/// If License is OEM
		/// </summary>
		OEM = 0x0001,

		/// <summary>
		/// License is exclusive and its demand should be decompensated
		/// </summary>
		Exclusive = 0x0002,

		/// <summary>
		/// If license direct objectassigned. All other usages will result in problems.
		/// </summary>
		Direct = 0x0004,

		/// <summary>
		/// Determines that license should be compensated only against object that refers to the same license provider as software
		/// </summary>
		LicenseProvider = 0x0008,

		/// <summary>
		/// Object can be assigned to license with another license model (e.g. VirtualInstance or FullLicense)
		/// </summary>
		ChangeLicenseModel = 0x0010,

		/// <summary>
		/// Object license pool should be found by looking for location, OU and cost center of target in right order.
		/// If any of pool is specified, lower parts should be skipped: location -> OU -> cost center
		/// </summary>
		NearestLicensePool = 0x0020,

        /// <summary>
        ///   Object license pool should found by searching of license with least difference by version of software.
        /// </summary>
        LeastDifferenceOfVersion = 0x0040
    }
}
