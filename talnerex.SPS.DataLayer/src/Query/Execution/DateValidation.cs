/*
 * Evaluates the SQL-style DATEADD, DATEDIFF and DATEPART functions over boxed argument arrays
 * whose first value is the datepart name. Each entry point checks the argument count and throws on
 * a missing name. It returns null when a date operand is null, then maps the name through
 * GetDatePartEnum and switches on the resulting DatePartType. Only DatePart passes the flag that
 * admits the weekday and ISO week names, so the other two reject those names with UnknownDatePart.
 * The private helpers at the bottom compute quarter, weekday and ISO week values.
 */
using System;

namespace talnerex.SPS.DataLayer.Query.Execution
{
    public class DateValidation
    {
        /// <summary>
        /// Internal form of a datepart name once GetDatePartEnum has folded its aliases together.
        /// </summary>
        private enum DatePartType
        {
            Year,
            Quarter,
            Month,
            DayOfYear,
            Day,
            Week,
            Hour,
            Minute,
            Second,
            Millisecond,
            DayOfWeek,
            IsoWeek
        }
        /// <summary>
        /// Expects { datepart name, amount, DateTime }. The amount must be boxed as an int exactly,
        /// because the unboxing cast throws InvalidCastException for any other numeric type.
        /// </summary>
        public static DateTime? DateAdd(object[] values)
        {
            if (values.Length != 3)
            {
                throw new ArgumentException();
            }
            if (values[0] == null || values[1] == null)
            {
                throw new ArgumentNullException();
            }
            if (values[2] == null)
            {
                return null;
            }
            var number = (int)values[1];
            var date = (DateTime)values[2];
            // The name is parsed only after the null checks, so a null date returns null even when
            // the name is unknown.
            var enumDatePart = GetDatePartEnum(values[0] as string);
            switch (enumDatePart)
            {
                case DatePartType.Year:
                    return date.AddYears(number);
                case DatePartType.Quarter:
                    // A quarter is three months, so an amount of 2 moves the date six months;
                    // AddMonths clamps the day to the target month's length.
                    return date.AddMonths(number * 3);
                case DatePartType.Month:
                    return date.AddMonths(number);
                // Day-of-year adds plain days, the same as Day.
                case DatePartType.DayOfYear:
                case DatePartType.Day:
                    return date.AddDays(number);
                case DatePartType.Week:
                    return date.AddDays(number * 7);
                case DatePartType.Hour:
                    return date.AddHours(number);
                case DatePartType.Minute:
                    return date.AddMinutes(number);
                case DatePartType.Second:
                    return date.AddSeconds(number);
                case DatePartType.Millisecond:
                    return date.AddMilliseconds(number);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Expects { datepart name, start DateTime, end DateTime } and returns end minus start as a
        /// boxed double, or null if either date is null. The calendar parts count boundaries
        /// crossed rather than elapsed time.
        /// </summary>
        public static object DateDiff(object[] values)
        {
            if (values.Length != 3)
            {
                throw new ArgumentException();
            }
            if (values[0] == null)
            {
                throw new ArgumentNullException();
            }
            if (values[2] == null || values[1] == null)
            {
                return null;
            }
            var startDate = (DateTime)values[1];
            var endDate = (DateTime)values[2];
            var enumDatePart = GetDatePartEnum(values[0] as string);
            switch (enumDatePart)
            {
                case DatePartType.Year:
                    // Only the year numbers are subtracted, so going from the last day of one year
                    // to the first day of the next already counts as 1.
                    return (double)(endDate.Year - startDate.Year);
                case DatePartType.Quarter:
                    // Example: a start in November (quarter 4) and an end in February of the next
                    // year (quarter 1) gives 1 * 4 + 1 - 4 = 1.
                    return (double)((((endDate.Year - startDate.Year) * 4) + GetQuarter(endDate)) - GetQuarter(startDate));
                case DatePartType.Month:
                    // The same dates in months give 1 * 12 + 2 - 11 = 3.
                    return (double)(((endDate.Year - startDate.Year) * 12) + endDate.Month - startDate.Month);
                case DatePartType.DayOfYear:
                case DatePartType.Day:
                    // TimeSpan.Days keeps whole days truncated toward zero, so 36 hours counts as
                    // 1 and -36 hours counts as -1.
                    return (double)(endDate - startDate).Days;
                case DatePartType.Week:
                    // The integer division happens before the cast, so 13 days gives 1 week and
                    // -13 days gives -1.
                    return (double)((endDate - startDate).Days / 7);
                case DatePartType.Hour:
                    // From here down the results are fractional totals, e.g. 90 minutes gives 1.5
                    // hours.
                    return (endDate - startDate).TotalHours;
                case DatePartType.Minute:
                    return (endDate - startDate).TotalMinutes;
                case DatePartType.Second:
                    return (endDate - startDate).TotalSeconds;
                case DatePartType.Millisecond:
                    return (endDate - startDate).TotalMilliseconds;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Expects { datepart name, DateTime } and returns the part as a boxed int, or null for a
        /// null date. The true flag lets the weekday and ISO week names through.
        /// </summary>
        public static object DatePart(object[] values)
        {
            if (values.Length != 2)
            {
                throw new ArgumentException();
            }
            if (values[0] == null)
            {
                throw new ArgumentNullException();
            }
            if (values[1] == null)
            {
                return null;
            }
            var date = (DateTime) values[1];
            var enumDatePart = GetDatePartEnum(values[0] as string, true);
            switch (enumDatePart)
            {
                case DatePartType.Year:
                    return date.Year;
                case DatePartType.Quarter:
                    return GetQuarter(date);
                case DatePartType.Month:
                    return date.Month;
                case DatePartType.DayOfYear:
                    return date.DayOfYear;
                case DatePartType.Day:
                    return date.Day;
                case DatePartType.Week:
                    // Counts seven-day blocks from the first day of the year regardless of
                    // weekday: day 8 gives (8 - 1) / 7 + 1 = 2.
                    return (date.DayOfYear - 1) / 7 + 1;
                case DatePartType.Hour:
                    return date.Hour;
                case DatePartType.Minute:
                    return date.Minute;
                case DatePartType.Second:
                    return date.Second;
                case DatePartType.Millisecond:
                    return date.Millisecond;
                case DatePartType.DayOfWeek:
                    return GetDayOfWeek(date);
                case DatePartType.IsoWeek:
                    return GetIsoWeek(date);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Monday to Saturday keep their DayOfWeek numbers 1 to 6, and Sunday, numbered 0 there,
        /// becomes 7.
        /// </summary>
        private static int GetDayOfWeek(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int) date.DayOfWeek;
        }

        /// <summary>
        /// Moving Monday to Wednesday forward three days lands on the Thursday of the same
        /// Monday-based week. Under FirstFourDayWeek that Thursday's week gives the number, so a
        /// Monday whose Thursday falls in the next year reports week 1 of that year.
        /// </summary>
        private static int GetIsoWeek(DateTime date)
        {
            var mDate = date;
            var mCalendar = System.Globalization.CultureInfo.InvariantCulture.Calendar;
            var day = mCalendar.GetDayOfWeek(mDate);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                mDate = mDate.AddDays(3);
            }
            return mCalendar.GetWeekOfYear(mDate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Accepts the SQL datepart names and abbreviations, matched without regard to case. The
        /// weekday and ISO week names are accepted only when forDatePartFn is set, and any other
        /// name throws UnknownDatePart. A null value throws on ToUpperInvariant.
        /// </summary>
        private static DatePartType GetDatePartEnum(string value, bool forDatePartFn = false)
        {
            switch (value.ToUpperInvariant())
            {
                case "YEAR":
                case "YY":
                case "YYYY":
                    return DatePartType.Year;
                case "QUARTER":
                case "QQ":
                case "Q":
                    return DatePartType.Quarter;
                case "MONTH":
                case "MM":
                case "M":
                    return DatePartType.Month;
                case "DAYOFYEAR":
                case "DY":
                case "Y":
                    return DatePartType.DayOfYear;
                case "DAY":
                case "DD":
                case "D":
                    return DatePartType.Day;
                case "WEEK":
                case "WK":
                case "WW":
                    return DatePartType.Week;
                case "HOUR":
                case "HH":
                    return DatePartType.Hour;
                case "MINUTE":
                case "MI":
                case "N":
                    return DatePartType.Minute;
                case "SECOND":
                case "SS":
                case "S":
                    return DatePartType.Second;
                case "MILLISECOND":
                case "MS":
                    return DatePartType.Millisecond;
                case "WEEKDAY" when forDatePartFn:
                case "DW" when forDatePartFn:
                    return DatePartType.DayOfWeek;
                case "ISO_WEEK" when forDatePartFn:
                case "ISOWK" when forDatePartFn:
                case "ISOWW" when forDatePartFn:
                    return DatePartType.IsoWeek;
                default:
                    throw ExpressionParserException.BuildException("UnknownDatePart", new object[] { value });
            }
        }

        /// <summary>
        /// Months 1-3 give quarter 1, 4-6 give quarter 2 and so on: month 11 gives (11 - 1) / 3 + 1
        /// = 4.
        /// </summary>
        private static int GetQuarter(DateTime date) =>  (date.Month - 1) / 3 + 1;        
    }
}
