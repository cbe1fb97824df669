/*
 * Exposes the library's date, time and date-time picker bases under this namespace as empty
 * subclasses that add nothing.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using talnerex.SPS.Utility;
using Valnonex.Web.UI.Controls;

namespace talnerex.SPS.WebUI.Components.Controls.DatePicker
{
	public class DatePicker : BaseDatePicker { }
 
	public class DateTimePicker : Valnonex.Web.UI.Controls.DateTimePicker.BaseDateTimePicker { }

	public class TimePicker : BaseTimePicker { }
}
