namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Unknown is pinned at 200, so new types can be added before it without shifting it.
  /// </summary>
  public enum AttributeType
  {
    StringType,
    GuidType,
    IntType,
    DateType,
    LongType,
    FloatType,
    BlobType,
    VirtualRelationEnd,
    TextType,
    BoolType,
    DecimalType,
    ExpressionGuidType,
    BitType,
    VarBinaryType,
    StringTypeShort,
    Currency,
    CurrencyCode,
    MultilingualSelectionListType,

    Unknown = 200
  }
}
