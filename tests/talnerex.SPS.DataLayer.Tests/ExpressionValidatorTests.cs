/*
 * Runs SQL-like conditions through ExpressionValidator against one in-memory row whose Name is
 * DBNull. The checks cover null handling in ISNULL and in CASE without ELSE, and that short,
 * double and decimal columns keep their type under unary minus and comparison. They also check
 * that DATEPART reads part names under the Turkish culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using talnerex.SPS.DataLayer.Query.Execution;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    /// <summary>
    /// Conditions evaluated in memory against one row, as ExpressionValidator runs them.
    /// </summary>
    public class ExpressionValidatorTests
    {
        /// <summary>
        /// Serves values by position, the position taken from the Columns map.
        /// </summary>
        private sealed class Row : IQueryExecutionSource
        {
            private readonly object[] _values;

            internal Row(params object[] values)
            {
                _values = values;
            }

            public object GetValue(int index) => _values[index];
        }

        /// <summary>
        /// Maps each column name to its position in Row and its CLR type. Check builds every row in
        /// this same order: Name, State, Amount, Count, Price.
        /// </summary>
        private static readonly Dictionary<string, (int Index, Type Type)> Columns = new Dictionary<string, (int Index, Type Type)>
        {
            ["Name"] = (0, typeof(string)),
            ["State"] = (1, typeof(int)),
            ["Amount"] = (2, typeof(double)),
            ["Count"] = (3, typeof(short)),
            ["Price"] = (4, typeof(decimal)),
        };

        /// <summary>
        /// State is 3 in this row. So CASE expressions testing 1 or 2 match no branch and, having
        /// no ELSE, yield NULL.
        /// </summary>
        private static bool Check(string condition) =>
            new ExpressionValidator(condition, Columns).ValidateCondition(new Row(DBNull.Value, 3, 1.5, (short)2, 2.5m));

        [Theory]
        [InlineData("ISNULL(Name, 'none') = 'none'")]
        [InlineData("CASE WHEN State = 1 THEN 'one' END IS NULL")]
        [InlineData("CASE State WHEN 1 THEN 'one' WHEN 2 THEN 'two' END IS NULL")]
        public void NoValue_GivesNull(string condition)
        {
            Assert.True(Check(condition));
        }

        [Theory]
        [InlineData("-Amount = -1.5")]
        [InlineData("-2 = -Count")]
        [InlineData("Price > 2")]
        public void NumericColumns_KeepTheirType(string condition)
        {
            Assert.True(Check(condition));
        }

        [Fact]
        public void DatePartNames_AreReadInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Turkish upper-cases i to a dotted capital İ, so a culture-sensitive upper-casing of
            // "minute" would not match the part name.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                // The minute of 13:04:05 is 4.
                Assert.Equal(4, DateValidation.DatePart(new object[] { "minute", new DateTime(2024, 5, 17, 13, 4, 5) }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
