/*
 * Holds a software object's id, name and version. It loads ownership, global software, license
 * provider and license model lazily from the SpsSoftwareClassBase record on first read. Each
 * nullable backing field stays null until its getter reads the data layer or a setter assigns a
 * value. Later reads return the cached value.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using Valnonex.Common;
using DataReader = talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components
{
  public class SoftwareInfo
  {
    /// <summary>
    /// Null means not yet loaded; assigning through a setter skips the database read.
    /// </summary>
    private Guid? _ownership;
    private Guid? _globalSoftware;
    private Guid? _licenseProvider;
    private Guid? _licenseModel;


    public Guid Id { get; set; }
    public string Name { get; set; }
    public int VersionNumber { get; set; }
    public Guid Ownership
    {
        get
        {
            if( _ownership == null )
            {
                // Unlike the other getters, this one casts the raw value instead of parsing it
                // with a default.
                _ownership = (Guid)DataReader.ClassReader.GetValue("SpsSoftwareClassBase", Id, "T(SpsCommonClassBase).OU");
            }
            return _ownership.Value;
        }
        set { _ownership = value; }
    }
    public Guid GlobalSoftware
    {
        get
        {
            if( _globalSoftware == null )
            {
                var result = ConvertHelper.ParseGuid( DataReader.ClassReader.GetValue( "SpsSoftwareClassBase", Id, "GlobalSoftware" ), Guid.Empty );
                // A missing or empty GlobalSoftware resolves to the software's own Id.
                _globalSoftware = result != Guid.Empty ? result : Id;
            }
            return _globalSoftware.Value;
        }
        set
        {
            _globalSoftware = value;
        }
    }
    public Guid LicenseProvider
    {
        get
        {
            if( _licenseProvider == null)
            {
                // Guid.Empty is cached as well, so a missing value is not read again.
                _licenseProvider = ConvertHelper.ParseGuid( DataReader.ClassReader.GetValue( "SpsSoftwareClassBase", Id, "LicenseProvider" ), Guid.Empty );
            }
            return _licenseProvider.Value;
        }
        set { _licenseProvider = value; }
    }
    public Guid LicenseModel
    {
        get
        {
            if( _licenseModel == null)
            {
                _licenseModel = ConvertHelper.ParseGuid( DataReader.ClassReader.GetValue( "SpsSoftwareClassBase", Id, "LicenseModel" ), Guid.Empty );
            }
            return _licenseModel.Value;
        }
        set { _licenseModel = value; }
    }
  }
}
