using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components
{
  /// <summary>
  /// The license validation status is used to get a more sophisticated answer as just <see cref="LicenseValidationResult"/> from the license validator.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal class LicenseValidationStatus : IComparable<LicenseValidationStatus>
  {
    #region Contructors

    /// <summary>
    /// Creates a new <see cref="LicenseValidationStatus"/> object.
    /// </summary>
    public LicenseValidationStatus(LicenseValidationResult result, LicenseValidationDetails details, int validCount, bool validUnlimited, int availableCount)
    {
      _result = result;
      _details = details;
      _validCount = validCount;
      _availableCount = availableCount;
      ValidUnlimited = validUnlimited;
    }

    #endregion

    #region Properties

    private LicenseValidationResult _result;

    /// <summary>
    /// Gets / sets the license validation result.
    /// </summary>
    public LicenseValidationResult ValidationResult
    {
      get => _result;
      set => _result = value;
    }

    private LicenseValidationDetails _details;

    /// <summary>
    /// Gets / sets the license validation details.
    /// </summary>
    public LicenseValidationDetails ValidationDetails
    {
      get => _details;
      set => _details = value;
    }

    private int _validCount;

    /// <summary>
    /// Gets / Sets the number of valid licenses.
    /// </summary>
    public int ValidCount
    {
      get => _validCount;
      set => _validCount = value;
    }

    private bool _validUnlimited;

    /// <summary>
    /// Gets / sets the boolean value whether the count for license for unlimited users is valid.
    /// </summary>
    public bool ValidUnlimited
    {
      get => _validUnlimited;
      set => _validUnlimited = value;
    }

    private int _availableCount;

    /// <summary>
    /// Gets / set the count of available licenses.
    /// </summary>
    public int AvailableCount
    {
      get => _availableCount;
      set => _availableCount = value;
    }

    private Dictionary<Guid, BaseLicenseAssignment> _baseLicenses;

    /// <summary>
    /// Gets / sets the list of base licenses, that are assigned with this license.
    /// </summary>
    public Dictionary<Guid, BaseLicenseAssignment> BaseLicenses
    {
      get
      {
        // Created lazily on first read, so BaseLicenses never returns null and CompareTo and
        // ToString can read Count without a null check.
        _baseLicenses = _baseLicenses ?? new Dictionary<Guid, BaseLicenseAssignment>();
        return _baseLicenses;
      }
    }

    #endregion


    /// <summary>
    /// Compares this object to another.
    /// </summary>
    /// <param name="other">The <see cref="LicenseValidationStatus"/> object to compare with.</param>
    /// <returns>
    /// -1 if this object is less than the <see cref="LicenseValidationStatus"/> object. 0 if they are equal.
    /// 1 if this object is greater than the <see cref="LicenseValidationStatus"/> object.
    /// </returns>
    public int CompareTo(LicenseValidationStatus other)
    {
      //If validation result, or the base license assignment count is not equal then this is greater.
      if (
        ValidationResult != other.ValidationResult
        || (BaseLicenses.Count != other.BaseLicenses.Count)
        || (other.BaseLicenses.Count > 0 && AvailableCount > other.AvailableCount)
        || (other.BaseLicenses.Count == 0 && AvailableCount == 0 && other.AvailableCount > 0)
      )
      {
        // CompareTo only ever yields 0 or 1, never -1, so it acts as an "equal or changed" test
        // rather than a sort order. For example, equal results and no base licenses on either
        // side, but this AvailableCount 0 against other 5, gives 1. Passing null for other throws.
        return 1;
      }

      //Otherwise all base licenses in this must be contained in "other"
      foreach (var id in BaseLicenses.Keys)
      {
        // Counts were already found equal above, so once every key here is also in other, both
        // dictionaries hold the same key set.
        if (!other.BaseLicenses.ContainsKey(id))
        {
          return 1;
        }

        var thisLicense = BaseLicenses[id];
        var otherLicense = other.BaseLicenses[id];
        // Any difference in license id or assigned count marks the whole status as changed.
        if (thisLicense.CompareTo(otherLicense) != 0)
        {
          //If one base license is not equal then this object is greater that the other.
          return 1;
        }
      }
      //Everything was equal
      return 0;
    }


    /// <summary>
    /// Converts the object to <see cref="System.String"/>.
    /// </summary>
    /// <returns>A string representation of this object.</returns>
    public override string ToString()
    {
      var result = new StringBuilder();
      // ValidationDetails is left out of the text, and it is also never used by CompareTo.
      result.AppendFormat("Validation: {0}, Valid count: {1}, Available count: {2}, Unlimited: {3}", ValidationResult, ValidCount, AvailableCount, ValidUnlimited);
      if (BaseLicenses.Count > 0)
      {
        // No separator or line break is written between segments, so the parts run together in the
        // output.
        result.AppendFormat("Base Licenses: {0}", BaseLicenses.Count);
        foreach (var entry in BaseLicenses)
        {
          result.AppendFormat("  ID: {0}, Base License: {1}, Assigned count: {2}", entry.Key, entry.Value.License, entry.Value.AssignedCount);
        }
      }
      return result.ToString();
    }
  }
}
