/*
 * Carries three values for one license validator run, all set once by the internal constructor and
 * exposed through getter-only properties, so they cannot change after construction.
 */
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components
{
  /// <summary>
  /// LicenseValidationContext to keep validation context information for a license validator run.
  /// </summary>
  internal class LicenseValidationContext
  {
    /// <summary>
    /// Stores each argument as given, without range or consistency checks, so negative or zero
    /// counts pass through unchanged.
    /// </summary>
    internal LicenseValidationContext(bool allowUnlimitedForOemLicenses, int relevantRestrictedToDeviceCount, int countWithRestrictedToDeviceConsidered)
    {
      AllowUnlimitedForOemLicenses = allowUnlimitedForOemLicenses;
      RelevantRestrictedToDeviceCount = relevantRestrictedToDeviceCount;
      CountWithRestrictedToDevicesConsidered = countWithRestrictedToDeviceConsidered;
    }

    internal bool AllowUnlimitedForOemLicenses { get; }
    internal int RelevantRestrictedToDeviceCount { get; }
    internal int CountWithRestrictedToDevicesConsidered { get; }
  }
}
