/*
 * Day rendering for BuildDayExpression: two digits, or short or long weekday name.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public enum DayStyle
  {
    TwoDigit,
    ShortWeekName,
    LongWeekName
  }
}
