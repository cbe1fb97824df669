/*
 * Set-only inputs that format builders receive: the expression to format, first and last pattern
 * flags, and forced invariant culture.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public interface IFormatExpressionBuilder
  {
    BaseExpression ExpressionToFormat
    {
      set;
    }

    bool IsFirstPattern
    {
      set;
    }

    bool IsLastPattern
    {
      set;
    }

    bool ForceInvariantCulture
    {
      set;
    }
  }
}
