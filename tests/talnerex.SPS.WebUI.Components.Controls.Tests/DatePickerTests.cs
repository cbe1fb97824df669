/*
 * Checks that SpsTimePicker takes a date posted under its UniqueID and reports a change, and that
 * when it is read-only the posted value is ignored, no change is reported and SelectedDate stays
 * null.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class DatePickerTests
    {
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void PostedDate_IsTakenUnlessTheTimePickerIsReadOnly(bool readOnly, bool taken)
        {
            var picker = new SpsTimePicker { ID = "Start", ReadOnly = readOnly };
            var form = new NameValueCollection { { picker.UniqueID, "2026-12-13" } };

            bool changed = ((IPostBackDataHandler)picker).LoadPostData(picker.UniqueID, form);

            Assert.Equal(taken, changed);
            Assert.Equal(taken ? new DateTime(2026, 12, 13) : (DateTime?)null, picker.SelectedDate);
        }
    }
}
