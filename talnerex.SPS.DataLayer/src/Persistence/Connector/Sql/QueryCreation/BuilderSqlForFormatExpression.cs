/*
 * Builds SQL Server expressions that turn a date value into formatted text, one format piece at a
 * time. GetFormatExpressionBuilder creates a builder only for a date parameter and points it at
 * the column visitor's StringBuilder. The caller then sets UseLeadingZero, IsFirstPattern and
 * IsLastPattern and calls one Build method per piece. Every Build method brackets its SQL with
 * PreBuildExpression and PostBuildExpression and renders the date by visiting it again with the
 * same visitor. So the date SQL is written in place, once or several times per piece. The culture
 * for abbreviated names and AM/PM designators can be switched to invariant before building.
 */
using System;
using System.Globalization;
using System.Text;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.Format;
using talnerex.SPS.DataLayer.Query.FunctionExpression;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    /// <summary>
    /// Appends SQL to the column visitor's builder that formats a date piece by piece; consecutive
    /// pieces are joined with "+" and the whole is wrapped in parentheses.
    /// </summary>
    internal class BuilderSqlForFormatExpression : IFormatExpressionBuilder
    {
        /// <summary>
        /// Renders _dateExpression on each AcceptVisitor call. Because _sqlBuilder is this
        /// visitor's ColumnSqlBuilder, every visit appends the date SQL exactly where the current
        /// piece is being written.
        /// </summary>
        protected VisitorBuilderSqlForBaseExpression _columnExpressionVisitor;
        /// <summary>
        /// The date operand, taken from the containing function's first parameter by the factory.
        /// Each Build method embeds it one or more times.
        /// </summary>
        protected BaseExpression _dateExpression;
        protected StringBuilder _sqlBuilder;
        /// <summary>
        /// The piece flags keep their value until the setter changes them. If IsFirstPattern is not
        /// cleared after the first piece, each later piece opens another parenthesis.
        /// </summary>
        private bool _isFirstPattern = false;
        private bool _isLastPattern = false;
        /// <summary>
        /// Captured when the builder is created, so later changes to the thread culture do not
        /// affect it unless ForceInvariantCulture is set again.
        /// </summary>
        protected DateTimeFormatInfo _dateFormat = CultureInfo.CurrentCulture.DateTimeFormat;

        /// <summary>
        /// Write-only. The factory sets it, and the Build methods read the field directly.
        /// </summary>
        public BaseExpression ExpressionToFormat
        {
            set { _dateExpression = value; }
        }

        public bool ForceInvariantCulture
        {
            set
            {
                // Controls which culture supplies abbreviated month and day names and AM/PM
                // designators; the long names from DATENAME follow the session language instead.
                _dateFormat = value ? DateTimeFormatInfo.InvariantInfo : CultureInfo.CurrentCulture.DateTimeFormat;
            }
        }

        /// <summary>
        /// Inspects only the first parameter of the function that contains the cast type. The
        /// visitor is kept both for rendering the date and as the target of all appended SQL.
        /// </summary>
        internal static IFormatExpressionBuilder GetFormatExpressionBuilder(CastFunctionExpressionType caseFunctionExpressionType, VisitorBuilderSqlForBaseExpression columnExpressionVisitor)
        {
            // Returns null when there is no first parameter or when it is not a date, so callers
            // must handle a missing builder.
            if (caseFunctionExpressionType.ContainingFunctionExpression.Parameter[0] == null)
                return null;
            // Stays null for every attribute type other than DateType, so only dates get a
            // builder.
            BuilderSqlForFormatExpression formatBuilder = null;
            // The fields are assigned directly because the factory is a static member of the base
            // class and the fields are protected.
            if (caseFunctionExpressionType.ContainingFunctionExpression.Parameter[0].AttributeType == AttributeType.DateType)
            {
                formatBuilder = new BuilderSqlForDateFormatExpression();
                formatBuilder.ExpressionToFormat = caseFunctionExpressionType.ContainingFunctionExpression.Parameter[0];
                formatBuilder._columnExpressionVisitor = columnExpressionVisitor;
                // Writes straight into the visitor's builder, so the format SQL lands inline in
                // the column SQL being built.
                formatBuilder._sqlBuilder = columnExpressionVisitor.ColumnSqlBuilder;
            }
            return formatBuilder;
        }

        /// <summary>
        /// Called at the start of each Build method, so the parenthesis goes before the first
        /// piece's SQL. For example, year, literal "-", month with first and last flagged gives "("
        /// year "+" N'-' "+" month ")".
        /// </summary>
        protected void PreBuildExpression()
        {
            if (_isFirstPattern)
            {
                _sqlBuilder.Append("(");
            }
        }

        /// <summary>
        /// Called after each piece's SQL, which is why the last piece's ")" closes the whole
        /// expression.
        /// </summary>
        protected void PostBuildExpression()
        {
            // The caller must flag the last piece; otherwise the output ends with a dangling "+"
            // and the opening parenthesis is never closed.
            _sqlBuilder.Append(_isLastPattern ? ")" : "+");
        }

        #region IFormatExpressionBuilder Members

        public bool IsFirstPattern
        {
            set { _isFirstPattern = value; }
        }

        public bool IsLastPattern
        {
            set { _isLastPattern = value; }
        }
        #endregion
    }

    internal class BuilderSqlForDateFormatExpression : BuilderSqlForFormatExpression, IDateFormatExpressionBuilder
    {
        /// <summary>
        /// With the default, numeric parts are cast without padding until the caller sets
        /// UseLeadingZero.
        /// </summary>
        private LeadingZero _useLeadingZero = LeadingZero.DontCreate;

        public LeadingZero UseLeadingZero
        {
            set { _useLeadingZero = value; }
        }

        /// <summary>
        /// A literal piece, such as a separator, that takes part in the "+" chain like any date
        /// part.
        /// </summary>
        public void BuildLiteralExpression(string expression)
        {
            PreBuildExpression();
            // Single quotes are doubled for the N'...' literal; a null expression gives N''.
            _sqlBuilder.AppendFormat("N'{0}'", expression == null ? null : expression.Replace("'", "''"));
            PostBuildExpression();
        }

        /// <summary>
        /// Only the four style and padding combinations below write SQL. The separators are written
        /// in every case.
        /// </summary>
        public void BuildYearExpression(YearStyle yearStyle)
        {
            PreBuildExpression();
            if (yearStyle == YearStyle.FourDigit && _useLeadingZero == LeadingZero.DontCreate)
            {
                _sqlBuilder.Append("CAST(YEAR(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(4))");
            }
            else if (yearStyle == YearStyle.FourDigit && _useLeadingZero == LeadingZero.Create)
            {
                // Pads with zeros and keeps the last four characters, e.g. year 987 gives
                // '0000987', then "0987".
                _sqlBuilder.Append("RIGHT(N'0000' + CAST(YEAR(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(4)), 4)");
            }
            else if (yearStyle == YearStyle.TwoDigit && _useLeadingZero == LeadingZero.DontCreate)
            {
                _sqlBuilder.Append("CAST(YEAR(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                // The year modulo 100 is not padded, e.g. 2007 gives "7" and 2010 gives "10".
                _sqlBuilder.Append(") % 100 AS NVARCHAR(2))");
            }
            else if (yearStyle == YearStyle.TwoDigit && _useLeadingZero == LeadingZero.Create)
            {
                // Takes the last two digits of the zero-padded year, e.g. 2007 gives "07".
                _sqlBuilder.Append("RIGHT(N'0000' + CAST(YEAR(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(4)), 2)");
            }
            PostBuildExpression();
        }

        /// <summary>
        /// Numeric styles depend on UseLeadingZero. The name styles ignore it.
        /// </summary>
        public void BuildMonthExpression(MonthStyle monthStyle)
        {
            PreBuildExpression();
            if (monthStyle == MonthStyle.TwoDigit && _useLeadingZero == LeadingZero.DontCreate)
            {
                _sqlBuilder.Append("CAST(MONTH(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2))");
            }
            else if (monthStyle == MonthStyle.TwoDigit && _useLeadingZero == LeadingZero.Create)
            {
                _sqlBuilder.Append("RIGHT(N'00' + CAST(MONTH(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2)), 2)");
            }
            else if (monthStyle == MonthStyle.LongName)
            {
                // DATENAME with m gives the month's full name in the server session's language.
                _sqlBuilder.Append("DATENAME(m,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(")");
            }
            else if (monthStyle == MonthStyle.ShortName)
            {
                // A CASE over the month number maps each value to the abbreviated name from
                // _dateFormat, so the names are fixed into the SQL text when it is built.
                _sqlBuilder.Append("CASE MONTH(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(")");
                // Thirteen entries because .NET month-name arrays hold 13 items, the last usually
                // empty; MONTH never returns 13, so that branch is never hit.
                for (int i = 1; i < 14; i++)
                {
                    // WHEN i uses array index i - 1, e.g. month 1 reads AbbreviatedMonthNames[0].
                    _sqlBuilder.AppendFormat(" WHEN {0} THEN N'{1}' ", i, _dateFormat.AbbreviatedMonthNames[i - 1]);
                }
                _sqlBuilder.Append(" ELSE N'' END");
            }
            PostBuildExpression();
        }

        /// <summary>
        /// Numeric day styles depend on UseLeadingZero. The week-name styles ignore it.
        /// </summary>
        public void BuildDayExpression(DayStyle dayStyle)
        {
            PreBuildExpression();
            if (dayStyle == DayStyle.TwoDigit && _useLeadingZero == LeadingZero.DontCreate)
            {
                _sqlBuilder.Append("CAST(DAY(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2))");
            }
            else if (dayStyle == DayStyle.TwoDigit && _useLeadingZero == LeadingZero.Create)
            {
                _sqlBuilder.Append("RIGHT(N'00' + CAST(DAY(");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2)), 2)");
            }
            else if (dayStyle == DayStyle.LongWeekName)
            {
                // DATENAME with dw gives the full weekday name in the session language, so no
                // @@datefirst adjustment is needed here.
                _sqlBuilder.Append("DATENAME(dw,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(")");
            }
            else if (dayStyle == DayStyle.ShortWeekName)
            {
                // Shifts DATEPART(dw) by @@datefirst so 0 is Sunday whatever the server's first
                // weekday, matching AbbreviatedDayNames, which starts at Sunday.
                _sqlBuilder.Append("CASE (DATEPART(dw,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                // Worked example: with @@datefirst 7, Sunday has dw 1, so (1+7-1)%7 = 0. With
                // @@datefirst 1, Sunday has dw 7, so (7+1-1)%7 = 0.
                _sqlBuilder.Append(") + @@datefirst - 1) % 7");
                for (int i = 0; i < 7; i++)
                {
                    // Result 0 maps to AbbreviatedDayNames[0], and so on up to 6. The ELSE branch
                    // cannot be reached because the modulo keeps values between 0 and 6.
                    _sqlBuilder.AppendFormat(" WHEN {0} THEN N'{1}' ", i, _dateFormat.AbbreviatedDayNames[i]);
                }
                _sqlBuilder.Append(" ELSE N'' END");
            }
            PostBuildExpression();
        }

        /// <summary>
        /// The twelve-hour forms evaluate DATEPART twice, so the date SQL appears twice inside each
        /// of these pieces.
        /// </summary>
        public void BuildHourExpression(HourStyle hourStyle)
        {
            PreBuildExpression();
            if (hourStyle == HourStyle.Twelve && _useLeadingZero == LeadingZero.DontCreate)
            {
                _sqlBuilder.Append("CAST(CASE WHEN DATEPART(hh,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                // 12-hour clock: hours 0 and 12 show as 12, e.g. 13 becomes 1.
                _sqlBuilder.Append(")%12 = 0 THEN 12 ELSE DATEPART(hh,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(")%12 END AS NVARCHAR(2))");
            }
            else if (hourStyle == HourStyle.Twelve && _useLeadingZero == LeadingZero.Create)
            {
                // Same mapping, padded to two characters, e.g. hour 21 gives 9, then "09".
                _sqlBuilder.Append("RIGHT(N'00' + CAST(CASE WHEN DATEPART(hh,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(")%12 = 0 THEN 12 ELSE DATEPART(hh,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(")%12 END AS NVARCHAR(2)), 2)");
            }
            else if (hourStyle == HourStyle.TwentyFour && _useLeadingZero == LeadingZero.DontCreate)
            {
                // Hours 0 to 23 fit easily in the cast width. No padding is applied, e.g. 7 stays
                // "7".
                _sqlBuilder.Append("CAST(DATEPART(hh,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(12))");
            }
            else if (hourStyle == HourStyle.TwentyFour && _useLeadingZero == LeadingZero.Create)
            {
                _sqlBuilder.Append("RIGHT(N'00' + CAST(DATEPART(hh,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2)), 2)");
            }
            PostBuildExpression();
        }

        public void BuildMinuteExpression()
        {
            PreBuildExpression();
            if (_useLeadingZero == LeadingZero.DontCreate)
            {
                // Minutes come from DATEPART with mi. With padding, e.g. 5 becomes "05".
                _sqlBuilder.Append("CAST(DATEPART(mi,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2))");
            }
            else if (_useLeadingZero == LeadingZero.Create)
            {
                _sqlBuilder.Append("RIGHT(N'00' + CAST(DATEPART(mi,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2)), 2)");
            }
            PostBuildExpression();
        }

        public void BuildSecondExpression()
        {
            PreBuildExpression();
            if (_useLeadingZero == LeadingZero.DontCreate)
            {
                // Seconds use DATEPART with s, padded the same way as minutes.
                _sqlBuilder.Append("CAST(DATEPART(s,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2))");
            }
            else if (_useLeadingZero == LeadingZero.Create)
            {
                _sqlBuilder.Append("RIGHT(N'00' + CAST(DATEPART(s,");
                _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                _sqlBuilder.Append(") AS NVARCHAR(2)), 2)");
            }
            PostBuildExpression();
        }

        public void BuildSecondFractionExpression(byte digitCount)
        {
            // Only 1 to 7 fraction digits are supported; any other count emits nothing, not even a
            // separator.
            if (digitCount > 7 || digitCount == 0)
                return;
            // The separator logic runs only after the digit count has been checked, so a rejected
            // count leaves the "+" chain as if this piece had never been called.
            PreBuildExpression();
            if (_useLeadingZero == LeadingZero.DontCreate)
            {
                // One digit is the tenths, ms/100, e.g. 345 ms gives "3". Values below 100 ms give
                // an empty string.
                if (digitCount == 1)
                {
                    _sqlBuilder.Append("CASE WHEN DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    _sqlBuilder.Append(")/ 100 = 0 THEN '' ELSE CAST(DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    _sqlBuilder.Append(")/100 as nvarchar(10)) END");
                }
                else if (digitCount == 2)
                {
                    // Two digits come from ms/10. Values below 10 ms give an empty string, e.g.
                    // 345 ms gives 34, then "34".
                    _sqlBuilder.Append("CASE WHEN DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    _sqlBuilder.Append(")/ 10 = 0 THEN '' ELSE CASE WHEN DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    // Reversing, casting to int and reversing again strips trailing zeros, e.g. 50
                    // ms gives 5, padded to "05", then cut to "0".
                    _sqlBuilder.Append(") < 100 THEN '0' ELSE '' END + RIGHT(REVERSE(CAST(CAST(REVERSE(CAST(DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    _sqlBuilder.Append(") /10 AS nvarchar(10))) AS int) AS nvarchar(10))),2) END");
                }
                else
                {
                    // Counts of 3 to 7 without padding all produce at most three digits, because
                    // only milliseconds are read.
                    _sqlBuilder.Append("CASE WHEN DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    // Without leading zeros a zero fraction is an empty string; otherwise trailing
                    // zeros are dropped, e.g. 120 ms gives "12".
                    _sqlBuilder.Append(") = 0 THEN '' ELSE CASE WHEN DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    // Leading zeros are put back before the trimmed digits, e.g. 50 ms gives '0' +
                    // "5", so "05", and 5 ms gives "005".
                    _sqlBuilder.Append(") < 10 THEN '00' WHEN DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    _sqlBuilder.Append(") < 100 THEN '0' ELSE '' END + RIGHT(REVERSE(CAST(CAST(REVERSE(CAST(DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    _sqlBuilder.Append(") AS nvarchar(10))) AS int) AS nvarchar(10))),3) END");
                }
            }
            else if (_useLeadingZero == LeadingZero.Create)
            {
                // Up to three digits are cut from the padded millisecond value. Counts of 4 to 7
                // add zeros afterwards.
                if (digitCount <= 3)
                {
                    _sqlBuilder.Append("LEFT(RIGHT(N'00' + CAST(DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    // Pads milliseconds to three digits and keeps the first digitCount, e.g. 7 ms
                    // with 2 digits gives "00".
                    _sqlBuilder.AppendFormat(") AS NVARCHAR(3)), 3), {0})", digitCount);
                }
                else
                {
                    // SQL time holds only milliseconds here, so digits past the third are filled
                    // with zeros, e.g. 5 digits adds "00".
                    string zeroFill = "0000".Substring(0, digitCount - 3);
                    _sqlBuilder.Append("LEFT(RIGHT(N'00' + CAST(DATEPART(ms,");
                    _dateExpression.AcceptVisitor(_columnExpressionVisitor);
                    // Worked example: 45 ms with 5 digits gives '00' + '45' + '00' = '004500'.
                    // RIGHT 5 then gives "04500", and LEFT 5 keeps it.
                    _sqlBuilder.AppendFormat(") AS NVARCHAR(8)) + N'{1}', {0}), {0})", digitCount, zeroFill);
                }
            }
            PostBuildExpression();
        }

        /// <summary>
        /// Hours 12 to 23 give the PM designator and hours 0 to 11 give AM. The designators come
        /// from _dateFormat when the SQL is built, not from the server.
        /// </summary>
        public void BuildAmPmExpression(byte digitCount)
        {
            PreBuildExpression();
            _sqlBuilder.Append("CASE WHEN DATEPART(hh,");
            _dateExpression.AcceptVisitor(_columnExpressionVisitor);
            if (digitCount == 1)
            {
                // One-letter designator takes only the first character; an empty designator gives
                // an empty string.
                _sqlBuilder.AppendFormat(") > 11 THEN N'{0}' ELSE N'{1}' END", _dateFormat.PMDesignator.Length > 0 ? _dateFormat.PMDesignator[0].ToString(CultureInfo.InvariantCulture) : "", _dateFormat.AMDesignator.Length > 0 ? _dateFormat.AMDesignator[0].ToString(CultureInfo.InvariantCulture) : "");
            }
            else
            {
                // Any digit count other than 1, including 0, writes the full designators.
                _sqlBuilder.AppendFormat(") > 11 THEN N'{0}' ELSE N'{1}' END", _dateFormat.PMDesignator, _dateFormat.AMDesignator);
            }
            PostBuildExpression();
        }
    }
}
