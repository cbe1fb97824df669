/*
 * Relation side of an attribute, with NoRelation pinned to 0.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public enum AttributeRelationSide
  {
    NoRelation = 0,
    One2N,
    N2One,
    N2M
  }
}
