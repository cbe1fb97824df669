namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Query-side type set. It is wider than the schema AttributeType, adding expression, list, null
  /// and asterisk kinds.
  /// </summary>
  public enum AttributeType
  {
    Unknown,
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
    Expression,
    BoolExpression,
    Null,
    Asterisk,
    ExpressionGuidType,
    BitType,
    VarBinaryType,
    GuidTypeList,
    IntTypeList,
    DateTypeList,
    StringTypeList,
    DoubleType,
    ShortType,
  }
}
