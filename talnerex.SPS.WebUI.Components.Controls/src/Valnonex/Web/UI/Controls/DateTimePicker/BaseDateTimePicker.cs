using System;
using Telerik.Web.UI;

namespace Valnonex.Web.UI.Controls.DateTimePicker
{
    /// <summary>Date and time picker: shows and prints the date with the time of day.</summary>
    public class BaseDateTimePicker : BaseDatePicker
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
