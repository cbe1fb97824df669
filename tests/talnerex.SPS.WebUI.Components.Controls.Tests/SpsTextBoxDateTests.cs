/*
 * Checks how SpsTextBox turns date text into a DateTime for a date attribute. Text that fits the
 * box's DateTimeFormat is read in that format, and other text is parsed as a general date.
 */
using System;
using System.Globalization;
using System.Threading;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class SpsTextBoxDateTests
    {
        private class DateTextBox : SpsTextBox
        {
            /// <summary>
            /// Makes the protected ConvertTextBoxValue callable from the test.
            /// </summary>
            public object Convert(string text, SPSReaderAttribute attribute) { return ConvertTextBoxValue(text, attribute); }
        }

        /// <summary>
        /// '05/04/26' under dd/MM/yy is read day first as 5 April 2026. '2026-12-13' does not fit
        /// that format and still parses as 13 December 2026.
        /// </summary>
        [Theory]
        [InlineData("05/04/26", 2026, 4, 5)]
        [InlineData("2026-12-13", 2026, 12, 13)]
        public void DateText_IsReadInTheBoxFormatOrElseAsAnyDate(string text, int year, int month, int day)
        {
            var manager = new SchemaManager("Dates", null);
            var due = new ObjectAttribute(Guid.NewGuid(), "Due", new ObjectClass(Guid.NewGuid(), "Task", manager), AttributeType.DateType, AttributeProxyRole.ForProxy, AttributeAllowNull.AllowNull, manager);
            var culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture makes the fallback parse the same on any machine; finally restores
            // the previous culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var box = new DateTextBox { DateTimeFormat = "dd/MM/yy" };
                Assert.Equal(new DateTime(year, month, day), box.Convert(text, new SPSReaderAttribute(due)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
