/*
 * Year as two or four digits, passed to BuildYearExpression.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public enum YearStyle
  {
    TwoDigit,
    FourDigit
  }
}
