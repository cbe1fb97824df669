/*
 * How language values resolve: not at all, through a cascade expression, or through a language
 * table.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum LanguageResolve
  {
    NotResolve,
    CascadeExpression,
    LanguageTable
  }
}
