/*
 * Explicit counts from One 0 through ZeroOrMany 3, plus NotDefined 99.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum Cardinality
  {
    One,
    OneOrMany,
    ZeroOrOne,
    ZeroOrMany = 3,
    NotDefined = 99,
  }
}
