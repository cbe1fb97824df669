/*
 * Hour rendering for BuildHourExpression: a 24-hour or a 12-hour clock.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public enum HourStyle
  {
    TwentyFour,
    Twelve
  }
}
