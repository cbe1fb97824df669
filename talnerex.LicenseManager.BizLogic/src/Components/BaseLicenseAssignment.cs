using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components
{
  /// <summary>
  /// Structure that stores the assignment for a specific base license.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal class BaseLicenseAssignment : IComparable<BaseLicenseAssignment>
  {
    /// <summary>
    /// Create a new <see cref="BaseLicenseAssignment"/> object.
    /// </summary>
    /// <param name="license">The id of the base license.</param>
    /// <param name="count">The number of assigned licenses for the base license.</param>
    public BaseLicenseAssignment(Guid license, int count)
    {
      // Values are taken as given; the count is not checked, so zero or negative counts are stored
      // unchanged.
      _license = license;
      _count = count;
    }

    private Guid _license;

    /// <summary>
    /// Gets / sets the actual base license id.
    /// </summary>
    public Guid License
    {
      get => _license;
      set => _license = value;
    }

    private int _count;

    /// <summary>
    /// Gets / sets the number of assigned licenses.
    /// </summary>
    public int AssignedCount
    {
      get => _count;
      set => _count = value;
    }

    /// <summary>
    /// Compares this object to another <see cref="BaseLicenseAssignment"/> object.
    /// </summary>
    /// <param name="other">The <see cref="BaseLicenseAssignment"/> object to compare with.</param>
    /// <returns>
    /// -1 if this object is less than the <see cref="BaseLicenseAssignment"/> object. 0 if they are equal.
    /// 1 if this object is greater than the <see cref="BaseLicenseAssignment"/> object.
    /// </returns>
    public int CompareTo(BaseLicenseAssignment other)
    {
      // Equality means both the id and the assigned count match. As with the status comparison,
      // the result is 0 or 1 only, and a null other throws.
      if (License != other.License || (AssignedCount != other.AssignedCount))
      {
        return 1;
      }
      return 0;
    }
  }
}
