/*
 * Writes AsqlParameter values to text and parses them back. The checks cover date lists, single
 * dates, text lists with fields after them, and float values, the last under a culture whose
 * decimal separator is a comma.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using talnerex.SPS.DataLayer.Query;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    /// <summary>
    /// Query parameters written into a serialized request and read back.
    /// </summary>
    public class AsqlParameterTests
    {
        /// <summary>
        /// The parse must consume exactly the written text. A final position equal to the length
        /// shows no field was left unread or read past.
        /// </summary>
        private static AsqlParameter RoundTrip(AsqlParameter parameter)
        {
            var text = new StringBuilder();
            parameter.SerializeToString(text);
            int position = 0;
            var copy = new AsqlParameter(text.ToString(), ref position);
            Assert.Equal(text.Length, position);
            return copy;
        }

        [Fact]
        public void DateList_RoundTrips()
        {
            var dates = new List<DateTime> { new DateTime(2024, 5, 17, 13, 4, 5), new DateTime(2023, 12, 31) };

            Assert.Equal(dates, RoundTrip(new AsqlParameter("@d", dates)).Value);
        }

        [Fact]
        public void TextList_KeepsTheFieldsAfterIt()
        {
            // Size is written after the list, so reading back 7 shows the parser found where the
            // list ends.
            var copy = RoundTrip(new AsqlParameter("@t", AttributeType.TextType, new List<string> { "a", "b" }) { Size = 7 });

            Assert.Equal(7, copy.Size);
        }

        [Fact]
        public void SingleDate_IsTypedAsDate()
        {
            var date = new DateTime(2024, 5, 17, 13, 4, 5);
            var parameter = new AsqlParameter("@d", date);

            Assert.Equal(AttributeType.DateType, parameter.ParameterType);
            Assert.Equal(date, RoundTrip(parameter).Value);
        }

        [Fact]
        public void DoubleValue_IsReadBackUnderACommaCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // Under de-DE a culture-aware format writes 1.5 as "1,5". The round trip must still
            // give 1.5f.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5f, RoundTrip(new AsqlParameter("@f", AttributeType.FloatType, 1.5)).Value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}
