namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// MultiRelation is fixed at 99, which is not contiguous with the other members.
  /// </summary>
  public enum AttributeRelationRole
  {
    NoRelation,
    LeftSide,
    RightSide,
    MultiRelation = 99,

    None = NoRelation, Left = LeftSide, Right = RightSide,
    /// <summary>The owning (left) side of a relation.</summary>
    Master = LeftSide,
  }
}
