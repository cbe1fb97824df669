/*
 * Relation kind read as IRelation.TypeRelation, with NoTypeRelation as 0.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum TypeRelation
  {
    NoTypeRelation,
    TypeRelation,
    CommonClassTypeRelation,
  }
}
