using System;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Objects
{
  /// <summary>The object type of self-service orders (the type defined by SPSSelfServiceOrderItemClassBase).</summary>
  public static class SelfServiceOrderItemType
  {
    public const string ClassName = "SPSSelfServiceOrderItemClassBase";

    public static Guid Type => SPSDataEngineSchemaReader.TypeGetIDFromClassID(SPSDataEngineSchemaReader.ClassGetIDFromName(SelfServiceOrderItemType.ClassName));
  }
}
