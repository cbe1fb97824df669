using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
  /// <summary>
  /// Base class for deriving Schema Builder classes which belongs to the user DB schema. 
  /// These are all represented somehow by entries within the SPSBasicSchemaObject table.
  /// For example: <see cref="SchemaBuilderObject"/>, <see cref="SchemaBuilderPropertySingle"/>, <see cref="SchemaBuilderFeature"/>, etc.  
  /// </summary>
  internal class SchemaBuilderPublicSchemaClass : SchemaBuilderSchemaClass
  {
    internal SchemaBuilderPublicSchemaClass(SchemaManager schemaManager, Transaction.SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
      : base(schemaManager, spsTransaction, schemaBuilder)
    {
    }

    internal SchemaBuilderPublicSchemaClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
      : base(schemaBuilderSchemaClass)
    {
    }

    #region Methods

    #region Methods for setting SPS meta information and culture values 

    /// <summary>
    /// Takes over the display names, culture values and meta information of 
    /// the given spsBase to the given publicSchemaClass.
    /// </summary>
    /// <param name="spsBase"><see cref="SPSBase"/> whose display names, culture values and meta values should be set at <paramref name="publicSchemaClass"/>.</param>
    /// <param name="publicSchemaClass"><see cref="BasicSchemaPublicClass"/> at which the display names, culture values and meta values should be set.</param>
    internal static void SetInfosToSchemaClass(SPSBase spsBase, BasicSchemaPublicClass publicSchemaClass)
    {
      // Meta info is written before culture values. Each step pushes its own changes into the data
      // sets.
      SetMetaInfoToSchemaClass(spsBase, publicSchemaClass);
      SetCultureValuesToSchemaClass(spsBase, publicSchemaClass);
    }

    /// <summary>
    /// Sets one meta info entry and refreshes the data sets immediately, instead of syncing the
    /// whole collection.
    /// </summary>
    internal void SetMetaInfoToSchemaClass(BasicSchemaPublicClass publicSchemaClass, string name, string value)
    {
      // Set the meta info to the publicSchemaClass
      publicSchemaClass.UpdateMetaInfo(name, value);
      // Update Meta info in the associated data sets.
      publicSchemaClass.UpdateDataSetMetaInfo();
    }

    protected void SetFlag(SchemaObjectFlag flag, BasicSchemaPublicClass internalObject, String primaryTable, SchemaDataConnector tableStoredIn)
    {
      SetMetaInfoToSchemaClass(internalObject, flag.ToString(), "1");
      // The flag is always recorded as meta info named after the enum value with "1". The database
      // flag and the in-memory property follow only for schema versions above 1.65: version 1.65
      // returns here, while 1.66 or 2.0 go on.
      if ((SchemaManager.VersionMain <= 1) && (SchemaManager.VersionMinor <= 65))
        return;
      _schemaBuilderDB.SetFlagObjectInDb(primaryTable, internalObject.ID, flag, tableStoredIn);
      switch (flag)
      {
        case SchemaObjectFlag.Hidden:
          internalObject.IsHidden = true;
          break;
        case SchemaObjectFlag.Obsolete:
          internalObject.Obsolete = true;
          break;
        default:
          throw new ArgumentOutOfRangeException("flag", flag, null);
      }
    }

    /// <summary>
    /// <para>
    /// Takes over the display names and culture values of 
    /// the given <paramref name="spsBase"/> to the given <paramref name="publicSchemaClass"/>.
    /// </para>
    /// <para>
    /// The value of <paramref name="spsBase"/> <see cref="SPSBase.Description"/> is also used 
    /// as the new value for <see cref="BasicSchemaPublicClass.Description"/>.
    /// </para>
    /// </summary>
    /// <param name="spsBase"><see cref="SPSBase"/> whose display names and culture values should be set at <paramref name="publicSchemaClass"/>.</param>
    /// <param name="publicSchemaClass"><see cref="BasicSchemaPublicClass"/> at which the display names and culture values should be set.</param>
    internal static void SetCultureValuesToSchemaClass(SPSBase spsBase, BasicSchemaPublicClass publicSchemaClass)
    {
      // The description is overwritten even when spsBase holds none.
      publicSchemaClass.Description = spsBase.Description;
      
      foreach (int cultureValueLCID in spsBase.DisplayNameIndexer.Keys)
      {
        publicSchemaClass.UpdateDisplayName(cultureValueLCID, spsBase.DisplayNameIndexer[cultureValueLCID]);
      }

      // Every schema class must keep an invariant display name. When none was supplied, the
      // current display name of spsBase fills it.
      if(! publicSchemaClass.ContainsDisplayName(SPSDataEngine.Instance().InvariantCulture.LCID))
      {
        publicSchemaClass.UpdateDisplayName(SPSDataEngine.Instance().InvariantCulture.LCID,
          spsBase.DisplayNameIndexer.CurrentValue);

        // The invariant name is also copied into spsBase. Otherwise the removal loop below would
        // find the invariant LCID missing from spsBase and clear the value just set.
        if(! spsBase.DisplayNameIndexer.Contains(SPSDataEngine.Instance().InvariantCulture.LCID))
        {
          spsBase.DisplayNameIndexer.AddInternal(SPSDataEngine.Instance().InvariantCulture.LCID,
            spsBase.DisplayNameIndexer.CurrentValue);
        }
      }

      // LCIDs that the schema class has but spsBase lacks are cleared with null, so the schema
      // ends up holding exactly the spsBase display names.
      foreach (var invLCID in publicSchemaClass.CultureValueLCIDs.Where(invLCID => ! spsBase.DisplayNameIndexer.Contains(invLCID)))
      {
        publicSchemaClass.UpdateDisplayName(invLCID, null);
      }

      publicSchemaClass.UpdateDataSetCultureValues();
    }

    internal static void SetMetaInfoToSchemaClass(SPSBase spsBase, BasicSchemaPublicClass publicSchemaClass)
    {
      // Only publicSchemaClass is checked; spsBase is used as given.
      if(publicSchemaClass == null)
        throw new ArgumentNullException("publicSchemaClass");

      // Take over the meta info from the SPSBase to the SchemaClass
      foreach (string metaInfoKey in spsBase.SPSMetaInfo.Keys){
        publicSchemaClass.UpdateMetaInfo(metaInfoKey, spsBase.SPSMetaInfo[metaInfoKey]);
      }

      // Remove the meta info which no longer exists at the SPSBase
      foreach (var metaInfo in (IEnumerable<SchemaMetaInfo>)publicSchemaClass.MetaInfo)
      {
        // Keys missing at spsBase are cleared with null, so the schema keeps no stale meta info.
        if (!spsBase.SPSMetaInfo.Contains(metaInfo.Name))
        {
          publicSchemaClass.UpdateMetaInfo(metaInfo.Name, null);
        }
      }

      publicSchemaClass.UpdateDataSetMetaInfo();
    }

    internal void RevertMetaInfoToOriginalForSchemaClass(SPSBase spsBase, BasicSchemaPublicClass publicSchemaClass)
    {
      // Take over the meta info from the SchemaClass to the SPSBase
      foreach (var metaInfoKey in publicSchemaClass.MetaInfo.Keys)
      {
        var metaInfo = publicSchemaClass.MetaInfo[metaInfoKey];

        // Clearing the custom value and the deletion mark leaves only the original value in
        // effect.
        metaInfo.CustomValue = null;
        metaInfo.IsDeleted = false;

        // An empty original means the key had no stored value, so spsBase loses it instead of
        // keeping an empty entry.
        if (string.IsNullOrEmpty(metaInfo.OriginalValue))
        {
          spsBase.SPSMetaInfo.RemoveInternal(metaInfoKey);
        }
        else
        {
          spsBase.SPSMetaInfo.SetInternal(metaInfoKey, metaInfo.OriginalValue);
        }
      }

      publicSchemaClass.UpdateDataSetMetaInfo();
    }

    internal void RevertDisplayNameToOriginalForSchemaClass(SPSBase spsBase, BasicSchemaPublicClass publicSchemaClass)
    {
      foreach (var lcid in publicSchemaClass.CultureValueLCIDs)
      {
        var cultureValue = publicSchemaClass.GetCultureValue(lcid);

        cultureValue.CustomDisplayName = null;
        cultureValue.IsDeleted = false;

        // The entry is removed first so the original replaces any custom name. LCIDs without an
        // original name stay absent.
        spsBase.DisplayNameIndexer.RemoveInternal(lcid);
        if (!string.IsNullOrEmpty(cultureValue.OriginalDisplayName))
        {
          spsBase.DisplayNameIndexer.AddInternal(lcid, cultureValue.OriginalDisplayName);
        }
      }
      publicSchemaClass.CustomDisplayName = null;
      publicSchemaClass.IsDeletedDisplayName = false;
      // The plain display name is reset too, not only the per-culture values.
      spsBase.InternalDisplayName = publicSchemaClass.OriginalDisplayName;
      publicSchemaClass.UpdateDataSetCultureValues();
    }

    #endregion

    #endregion
  }
}
