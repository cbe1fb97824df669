using System;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Objects
{
  /// <summary>The object type of Active Directory domains (the type defined by SPSADDomainClassBase).</summary>
  public static class ADDomainType
  {
    public const string ClassName = "SPSADDomainClassBase";

    public static Guid Type => SPSDataEngineSchemaReader.TypeGetIDFromClassID(SPSDataEngineSchemaReader.ClassGetIDFromName(ADDomainType.ClassName));
  }
}
