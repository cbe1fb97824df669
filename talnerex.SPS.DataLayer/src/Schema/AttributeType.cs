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

    Unknown = 200,

    // Names the grid layout and search code use for the same types.
    Undefined = Unknown, String = StringType, Guid = GuidType, Int = IntType, DateTime = DateType, Long = LongType,
    Single = FloatType, Blob = BlobType, Text = TextType, Bool = BoolType, Decimal = DecimalType,
    Binary = VarBinaryType, ObjectReference = ExpressionGuidType,
    // The key column of a relation (its own side) holds the related ID.
    RelationID = GuidType,
    AttributeTypeBlob = BlobType, AttributeTypeBoolean = BoolType, _NULL = Unknown,
    // Names the fragment grid uses.
    Boolean = BoolType, Integer = IntType, LongInteger = LongType, Real = FloatType, CompoundedReal = DecimalType,
    ShortText = StringTypeShort, MidsizedText = StringType, TableReference = ExpressionGuidType,
    // Names the search area uses.
    Normal = StringType, Float = FloatType, BinaryNotes = TextType,
    date = DateType, reference = ExpressionGuidType,
    // Name the attribute markers (required/recommended) use for a reference to other data.
    DataReference = ExpressionGuidType,
    // Names the portal's grid layout search panel uses.
    StringLong = TextType, Picklist = MultilingualSelectionListType, SmallInteger = IntType,
    // Types the schema does not define; no attribute has them.
    Timestamp = 201, Xml = 202, Time = 203, DateTimeOffset = 204, Status = 205, IntegerWithUnit = 206, MethodPointer = 207, Mail = 208, ImageURI = 209
  }
}
