/*
 * Month as two digits or as a short or long name, for BuildMonthExpression.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public enum MonthStyle
  {
    TwoDigit,
    ShortName,
    LongName
  }
}
