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

    // Names the grid layout code uses for the same types.
    Undefined = Unknown, String = StringType, Guid = GuidType, Int = IntType, Date = DateType, Long = LongType,
    Single = FloatType, Blob = BlobType, Bool = BoolType, Decimal = DecimalType, VarBinary = VarBinaryType,
    // Types the parser does not produce.
    Timestamp = 101, Xml = 102, Time = 103, DateTimeOffset = 104,
  }
}
