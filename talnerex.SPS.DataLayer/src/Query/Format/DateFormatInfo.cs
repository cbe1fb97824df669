/*
 * Turns a custom date format string into an ordered list of patterns, then hands them to a format
 * expression builder. ParseDateTimeFormat reads runs of one repeated character. A run of y, M, d,
 * H or h, m, s, f or F, or t becomes one field pattern, and ':' and '/' become separator patterns.
 * All other text, quoted text and escaped characters collect into a buffer, which becomes a
 * literal pattern before the next field and at the end. CreateExpression walks the list in that
 * order and marks the first and last pattern for the builder.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// A date format string (custom .NET date and time format: yyyy, MM, dd, HH, mm, ss, f, tt,
    /// ':' and '/' separators, quoted or escaped literals) parsed into patterns that a format
    /// expression builder turns into an expression.
    /// </summary>
    internal class DateFormatInfo : IFormatInfo
    {
        private readonly List<DateFormatPattern> _patterns = new List<DateFormatPattern>();

        internal IList<DateFormatPattern> Patterns => _patterns;

        internal static DateFormatInfo ParseDateTimeFormat(string format, BaseExpression expressionToFormat)
        {
            var info = new DateFormatInfo();
            var literal = new StringBuilder();
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                // count is the length of the run, so "yyyy" gives count 4 and one year pattern
                // takes all four characters.
                int count = 1;
                while (i + count < format.Length && format[i + count] == c) count++;
                DateFormatPattern pattern = null;
                switch (c)
                {
                    case 'y':
                        // Three or more y give four digits; "yy" gives two digits with a leading
                        // zero, "y" two digits without.
                        pattern = new DateFormatYearPattern(count >= 3 ? YearStyle.FourDigit : YearStyle.TwoDigit, count == 1 ? LeadingZero.DontCreate : LeadingZero.Create);
                        break;
                    case 'M':
                        // "MMMM" gives the long name, "MMM" the short name, "MM" and "M" digits.
                        pattern = new DateFormatMonthPattern(count >= 4 ? MonthStyle.LongName : count == 3 ? MonthStyle.ShortName : MonthStyle.TwoDigit, count == 1 ? LeadingZero.DontCreate : LeadingZero.Create);
                        break;
                    case 'd':
                        pattern = new DateFormatDayPattern(count >= 4 ? DayStyle.LongWeekName : count == 3 ? DayStyle.ShortWeekName : DayStyle.TwoDigit, count == 1 ? LeadingZero.DontCreate : LeadingZero.Create);
                        break;
                    case 'H':
                    case 'h':
                        pattern = new DateFormatHourPattern(c == 'H' ? HourStyle.TwentyFour : HourStyle.Twelve, count == 1 ? LeadingZero.DontCreate : LeadingZero.Create);
                        break;
                    case 'm':
                        pattern = new DateFormatMinutePattern(count == 1 ? LeadingZero.DontCreate : LeadingZero.Create);
                        break;
                    case 's':
                        pattern = new DateFormatSecondPattern(count == 1 ? LeadingZero.DontCreate : LeadingZero.Create);
                        break;
                    case 'f':
                    case 'F':
                        // The run length is the number of fraction digits; f creates leading
                        // zeros, F does not.
                        pattern = new DateFormatSecondFractionPattern((byte)count, c == 'f' ? LeadingZero.Create : LeadingZero.DontCreate);
                        break;
                    case 't':
                        pattern = new DateFormatAmPmPattern((byte)count);
                        break;
                    case ':':
                        pattern = new DateFormatTimeSeperatorPattern();
                        // Separators take one character even when repeated, so "::" gives two
                        // separator patterns.
                        count = 1;
                        break;
                    case '/':
                        pattern = new DateFormatDateSeperatorPattern();
                        count = 1;
                        break;
                    case '\'':
                    case '"':
                        // A quote starts literal text that ends at the same quote; an unclosed
                        // quote takes the rest of the string. For "HH 'at' mm" this appends "at",
                        // and i = end + 1 skips the closing quote.
                        int end = format.IndexOf(c, i + 1);
                        if (end < 0) end = format.Length;
                        literal.Append(format, i + 1, end - i - 1);
                        i = end + 1;
                        continue;
                    case '\\':
                        // A backslash adds the next character as literal text; a trailing
                        // backslash adds nothing and moves i past the end.
                        if (i + 1 < format.Length) literal.Append(format[i + 1]);
                        i += 2;
                        continue;
                    default:
                        literal.Append(c);
                        i++;
                        continue;
                }
                // Pending literal text is added first so the patterns keep the written order.
                info.AddLiteral(literal);
                info._patterns.Add(pattern);
                i += count;
            }
            info.AddLiteral(literal);
            return info;
        }

        private void AddLiteral(StringBuilder literal)
        {
            if (literal.Length == 0) return;
            _patterns.Add(new DateFormatLiteralPattern(literal.ToString()));
            // Clearing the buffer keeps the same text from being added twice.
            literal.Length = 0;
        }

        /// <summary>
        /// Hands each pattern to the builder, telling it which is the first and the last one.
        /// </summary>
        public void CreateExpression(IFormatExpressionBuilder builder)
        {
            // The builder has to implement IDateFormatExpressionBuilder, else this cast throws.
            var dateBuilder = (IDateFormatExpressionBuilder)builder;
            for (int i = 0; i < _patterns.Count; i++)
            {
                builder.IsFirstPattern = i == 0;
                // With a single pattern, that pattern is both first and last.
                builder.IsLastPattern = i == _patterns.Count - 1;
                builder.ForceInvariantCulture = _patterns[i].ForceInvariantCulture;
                _patterns[i].BuildExpression(dateBuilder);
            }
        }
    }
}
