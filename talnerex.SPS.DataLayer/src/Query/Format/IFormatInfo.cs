/*
 * Gives its format to the builder that is passed to CreateExpression.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public interface IFormatInfo
  {
    void CreateExpression(IFormatExpressionBuilder builder);
  }
}
