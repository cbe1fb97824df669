/*
 * Checks that cF4SDHealthCardRawData.GetDateTime turns a date-time string into a nullable DateTime
 * with the expected fields, marked as UTC.
 */
using System;
using LORDALIX.FASD.Base;
using Xunit;

namespace LORDALIX.Tests
{
    public class HealthCardRawDataTests
    {
        [Fact]
        public void DateTextFromAColumnIsReadAsUtc()
        {
            var Value = cF4SDHealthCardRawData.GetDateTime("2024-03-01 08:30:00");
            Assert.Equal(new DateTime(2024, 3, 1, 8, 30, 0), Value);
            // Kind needs its own check because DateTime equality ignores Kind, so the comparison
            // above would also pass for a Local or Unspecified value.
            Assert.Equal(DateTimeKind.Utc, Value.Value.Kind);
        }
    }
}
