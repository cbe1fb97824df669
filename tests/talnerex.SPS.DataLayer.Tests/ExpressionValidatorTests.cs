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
        [Fact]
        public void DatePartNames_AreReadInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Equal(4, DateValidation.DatePart(new object[] { "minute", new DateTime(2024, 5, 17, 13, 4, 5) }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
