/*
 * Whether a relation gets a database relation; the type of IRelation.DBRelation.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum DBRelation
  {
    AddRelation,
    NoRelation
  }
}
