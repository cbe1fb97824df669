/*
 * Reuses SpsDatePicker's data binding, but creates a date-and-time picker and formats printed
 * values with both date and time.
 */
using System;
using Valnonex.Web.UI.Controls.Utility;
using Telerik.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class SpsDateTimePicker : SpsDatePicker
    {
        protected override RadDatePicker CreateDatePicker()
        {
            return InitializeDateTimePicker();
        }

        protected override string FormatValueToPrint(DateTime dateTime)
        {
            return FormatDateTimeToPrint(dateTime);
        }
    }
}
