/*
 * Turns the schema meta info of object types into TypeMetaInfo records for the UI. GetMetaInfo
 * walks the given type IDs in order and hands each existing type to ReadMetaInfo. GetClassTypes
 * feeds GetMetaInfo the types a class is used in. Each flag counts as false unless its stored text
 * parses as true.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Utility
{
  /// <summary>Reads TypeMetaInfo of object types from the schema.</summary>
  public static class TypesHelper
  {
    /// <summary>Meta info of the given types, in the given order; IDs that are no type are skipped.</summary>
    public static TypeMetaInfo[] GetMetaInfo(Guid[] typeIds)
    {
      List<TypeMetaInfo> result = new List<TypeMetaInfo>();
      // A null array gives an empty array, never null.
      if (typeIds == null)
        return result.ToArray();
      foreach (Guid typeId in typeIds)
      {
        if (SPSDataEngineSchemaReader.TypeExists(typeId))
          result.Add(TypesHelper.ReadMetaInfo(typeId));
      }
      return result.ToArray();
    }

    /// <summary>Meta info of every type the class is used in.</summary>
    public static TypeMetaInfo[] GetClassTypes(Guid classId)
    {
      return TypesHelper.GetMetaInfo(SPSDataEngineSchemaReader.ClassUsedInTypes(classId));
    }

    private static TypeMetaInfo ReadMetaInfo(Guid typeId)
    {
      string displayName = SPSDataEngineSchemaReader.TypeGetCultureInfo(typeId);
      Guid wizardId;
      // A missing SPSWizardID, or one that is not a GUID, leaves WizardID as Guid.Empty.
      Guid.TryParse(SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "SPSWizardID"), out wizardId);
      return new TypeMetaInfo()
      {
        TypeID = typeId,
        TypeDisplayName = string.IsNullOrEmpty(displayName) ? SPSDataEngineSchemaReader.TypeGetNameFromID(typeId) : displayName,
        DisableUINew = TypesHelper.ReadFlag(typeId, "DisableUINew"),
        IsDisplayWizard = TypesHelper.ReadFlag(typeId, "DisplaySPSWizard"),
        WizardID = wizardId,
        IsExtendedDialog = TypesHelper.ReadFlag(typeId, "EnableExtendedDialog"),
        IsMultipleObjects = TypesHelper.ReadFlag(typeId, "IsMultipleObjects"),
        IsNoDialog = TypesHelper.ReadFlag(typeId, "IsNoDialog")
      };
    }

    private static bool ReadFlag(Guid typeId, string metaInfoName)
    {
      bool value;
      // For example, "True" or "true" gives true, while "yes" or "1" gives false.
      return bool.TryParse(SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, metaInfoName), out value) && value;
    }
  }
}
