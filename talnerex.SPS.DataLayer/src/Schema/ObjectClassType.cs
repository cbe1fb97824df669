namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Class kinds. They are implicitly numbered in order, so append new members at the end.
  /// </summary>
  public enum ObjectClassType
  {
    BasicSchemaClass,
    CustomTypeClass,
    BasicSchemaRelationHelperClass,
    CustomClass,
    PickupValueClass,
    BasicSchemaTypeClass,
    QueryResultClass,
    LanguageClass,
    StagingClass,
    CustomCommonClass,
    ViewBasedClass,
    StructureClass,
    SimpleCustomCommonClass,
    SimpleCustomTypeClass,

    /// <summary>The report helper's name for a pickup (value) class of the schema.</summary>
    SchemaPickup = PickupValueClass,

    /// <summary>Class whose objects are picked one at a time (the fragment grid then allows a single selection).</summary>
    AskManual = SimpleCustomTypeClass + 1,

    /// <summary>The portal drop-down's names: a class of its own objects, and a pickup (value) class.</summary>
    Concrete = CustomClass, Pickup = PickupValueClass,
  }
}
