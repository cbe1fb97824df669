/*
 * Builds a date format piece by piece: literals, year, month, day, hour, minute, second, second
 * fractions and AM/PM, each with its style enum or digit count. UseLeadingZero is set-only,
 * alongside the inherited pattern flags.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
  public interface IDateFormatExpressionBuilder: IFormatExpressionBuilder
  {
    LeadingZero UseLeadingZero
    {
      set;
    }

    void BuildLiteralExpression(string expression);
    void BuildYearExpression(YearStyle yearStyle);
    void BuildMonthExpression(MonthStyle _style);
    void BuildDayExpression(DayStyle _style);
    void BuildHourExpression(HourStyle _style);
    void BuildMinuteExpression();
    void BuildSecondExpression();
    void BuildSecondFractionExpression(byte digitCount);
    void BuildAmPmExpression(byte digitCount);
  }
}
