/*
 * Defines the concrete date-format elements, each ending in exactly one builder call. Literal and
 * separator patterns emit text, while the year, month, day, hour, minute, second, fraction and
 * AM/PM patterns first push their leading-zero setting onto the builder and then request their
 * part. The leading-zero setting lives on the builder, not in the call, so each of those patterns
 * sets it right before its own call.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
    using System.Globalization;

    internal class DateFormatLiteralPattern : DateFormatPattern
    {
        private readonly string _literal;

        /// <summary>
        /// The text is stored unchanged with no null check, so whatever is passed reaches the
        /// builder as is.
        /// </summary>
        public DateFormatLiteralPattern(string value)
        {
            _literal = value;
        }

        /// <summary>
        /// Leaves builder.UseLeadingZero untouched, so the builder keeps whatever the previous
        /// element set.
        /// </summary>
        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.BuildLiteralExpression(_literal);
        }
    }

    internal class DateFormatTimeSeperatorPattern : DateFormatPattern
    {
        /// <summary>
        /// Reads the separator from the current thread culture each time it is built, not at
        /// construction, so it follows the culture active at that moment; under en-US this emits
        /// ":".
        /// </summary>
        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.BuildLiteralExpression(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
        }
    }

    internal class DateFormatDateSeperatorPattern : DateFormatPattern
    {
        /// <summary>
        /// Same culture lookup as the time separator; under en-US the date separator is "/".
        /// </summary>
        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.BuildLiteralExpression(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
        }
    }

    internal class DateFormatYearPattern : DateFormatPattern
    {
        private readonly YearStyle _style;

        public DateFormatYearPattern(YearStyle style, LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
            _style = style;
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            // Set on every call because the setting is held by the builder: without it, the year
            // would use whatever value an earlier element left behind.
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildYearExpression(_style);
        }
    }

    internal class DateFormatMonthPattern : DateFormatPattern
    {
        private readonly MonthStyle _style;

        public DateFormatMonthPattern(MonthStyle style, LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
            _style = style;
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildMonthExpression(_style);
        }
    }

    internal class DateFormatDayPattern : DateFormatPattern
    {
        private readonly DayStyle _style;

        public DateFormatDayPattern(DayStyle style, LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
            _style = style;
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildDayExpression(_style);
        }
    }

    internal class DateFormatHourPattern : DateFormatPattern
    {
        private readonly HourStyle _style;

        public DateFormatHourPattern(HourStyle style, LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
            _style = style;
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildHourExpression(_style);
        }
    }

    internal class DateFormatMinutePattern : DateFormatPattern
    {
        public DateFormatMinutePattern(LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildMinuteExpression();
        }
    }

    internal class DateFormatSecondPattern : DateFormatPattern
    {
        public DateFormatSecondPattern(LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildSecondExpression();
        }
    }

    internal class DateFormatSecondFractionPattern : DateFormatPattern
    {
        private readonly byte _digitCount;

        /// <summary>
        /// digitCount goes to the builder unchanged; being a byte it ranges 0 to 255, with no
        /// further check here.
        /// </summary>
        public DateFormatSecondFractionPattern(byte digitCount, LeadingZero useLeadingZero)
            : base(useLeadingZero)
        {
            _digitCount = digitCount;
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildSecondFractionExpression(_digitCount);
        }
    }

    internal class DateFormatAmPmPattern : DateFormatPattern
    {
        private readonly byte _digitCount;

        /// <summary>
        /// Uses the parameterless base constructor, so _useLeadingZero is always DontCreate for
        /// this pattern.
        /// </summary>
        public DateFormatAmPmPattern(byte digitCount)
        {
            _digitCount = digitCount;
        }

        public override void BuildExpression(IDateFormatExpressionBuilder builder)
        {
            // This therefore resets the builder's leading-zero setting to DontCreate before the
            // AM/PM part.
            builder.UseLeadingZero = _useLeadingZero;
            builder.BuildAmPmExpression(_digitCount);
        }
    }
}
