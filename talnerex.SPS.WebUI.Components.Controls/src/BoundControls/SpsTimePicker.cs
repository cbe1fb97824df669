/*
 * Binds a time-only picker to a data object attribute, reusing the date picker but with a time
 * picker and time formatting. DataBaseFormat decides whether the attribute is stored as DateTime
 * or "HH:mm" text.
 */
#region using

using System;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsTimePicker : SpsDatePicker
	{
		public enum DataBaseFieldType
		{
			DateTime,
			Text
		}

		public DataBaseFieldType DataBaseFormat { get; set; }

		#region Overrides

		protected override RadDatePicker CreateDatePicker()
		{
			return base.InitializeTimePicker();
		}

		protected override string FormatValueToPrint(DateTime dateTime)
		{
			return base.FormatTimeToPrint(dateTime);
		}

		protected override void LoadDataObjectValue(object value)
		{
			// Text values are parsed, so stored "14:30" loads as today's date at 14:30; seconds
			// are dropped on save.
			DateTime date = DataBaseFormat == DataBaseFieldType.Text
				? DateTime.Parse(value.ToString())
			    : (DateTime) value;
			if (SelectedDate != date)
			{
				SelectedDate = date;
			}
		}

		protected override void SaveDataObjectValue(DateTime date)
		{
			DataObject[SpsClass][SpsAttribute] = DataBaseFormat == DataBaseFieldType.Text
				? date.ToString("HH:mm")
				: (object)date;
		}

		#endregion
	}
}
