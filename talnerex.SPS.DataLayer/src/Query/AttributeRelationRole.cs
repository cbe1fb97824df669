/*
 * Query-side relation roles; LeftSide is 0 here but 1 in the public schema enum of the same name.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal enum AttributeRelationRole
  {
    LeftSide,
    RightSide,
    LeftNMSide,
    RightNMSide,
    NoRelation,
    Unknown,
    MultiRelation,
  }
}
