// Stand-in for the Infragistics.WebUI.WebSchedule date chooser and calendar (Infragistics NetAdvantage for ASP.NET), which no registry serves.
// The chooser renders a date input whose choice is kept, for the postback, in the hidden field
// "<UniqueID>_hidden" as <DateChooser Value="yyyyxMxd"/>.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Infragistics.WebUI.WebDropDown;

namespace Infragistics.WebUI.WebSchedule
{
	public class WebDateChooser : WebControl
	{
		public delegate void ValueChangedEventHandler(object sender, WebDateChooserEventArgs e);

		public WebDateChooser()
			: base(HtmlTextWriterTag.Span)
		{
			AllowNull = true;
		}

		public event ValueChangedEventHandler ValueChanged;

		public object Value
		{
			get { return ViewState["Value"]; }
			set { ViewState["Value"] = value; }
		}

		public DateTime MinDate
		{
			get { return CalendarLayout.MinDate; }
			set { CalendarLayout.MinDate = value; }
		}

		public DateTime MaxDate
		{
			get { return CalendarLayout.MaxDate; }
			set { CalendarLayout.MaxDate = value; }
		}

		public bool ReadOnly { get; set; }

		public bool AllowNull { get; set; }

		public bool Editable { get; set; }

		public string NullDateLabel { get; set; }

		public bool Section508Compliant { get; set; }

		public BrowserTarget BrowserTarget { get; set; }

		public CalendarLayout CalendarLayout { get; } = new CalendarLayout();

		public DropButton DropButton { get; } = new DropButton();

		public System.Web.UI.WebControls.Style DropDownStyle { get; } = new System.Web.UI.WebControls.Style();

		public ExpandEffects ExpandEffects { get; } = new ExpandEffects();

		public DateChooserClientSideEvents ClientSideEvents { get; } = new DateChooserClientSideEvents();

		public string ImageDirectory { get; set; }

		public string JavaScriptFileName { get; set; }

		public string JavaScriptFileNameCommon { get; set; }

		public string CalendarJavaScriptFileName { get; set; }

		/// <summary>Raises ValueChanged; false when a handler cancelled the change.</summary>
		public virtual bool OnValueChanged(object newVal, object oldVal)
		{
			var e = new WebDateChooserEventArgs(newVal, oldVal);
			if (ValueChanged != null)
				ValueChanged(this, e);
			return !e.Cancel;
		}

		/// <summary>
		/// Renders the browser's native date input and a hidden state field, not the Infragistics
		/// drop-down calendar, so DropButton, ExpandEffects, DropDownStyle, ImageDirectory,
		/// BrowserTarget and the script file names have no effect in this stub.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			string hiddenId = ClientID + "_hidden";
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Value is DateTime ? ((DateTime)Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty);
			if (MinDate != DateTime.MinValue)
				writer.AddAttribute("min", MinDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			if (MaxDate != DateTime.MinValue)
				writer.AddAttribute("max", MaxDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			if (ReadOnly || !Editable)
				writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
			if (!Enabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			writer.AddAttribute("onchange", string.Format(
				"document.getElementById('{0}').value=encodeURIComponent('<DateChooser Value=\"'+this.value.replace(/-/g,'x')+'\"/>');", hiddenId));
			if (!string.IsNullOrEmpty(ClientSideEvents.OnBlur))
				writer.AddAttribute("onblur", string.Format("{0}('{1}', event);", ClientSideEvents.OnBlur, ClientID));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, hiddenId);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "_hidden");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (!string.IsNullOrEmpty(ClientSideEvents.InitializeDateChooser))
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Script);
				writer.Write(ClientSideEvents.InitializeDateChooser + ";");
				writer.RenderEndTag();
			}
		}

		public class WebDateChooserEventArgs : EventArgs
		{
			public WebDateChooserEventArgs(object value, object oldValue)
			{
				Value = value;
				OldValue = oldValue;
			}

			public object Value { get; private set; }

			public object OldValue { get; private set; }

			public bool Cancel { get; set; }
		}
	}

	/// <summary>A month calendar.</summary>
	public class WebCalendar : WebControl
	{
		public WebCalendar()
			: base(HtmlTextWriterTag.Table)
		{
		}

		public CalendarLayout Layout { get; } = new CalendarLayout();

		/// <summary>
		/// Always lays out the current month, six weeks from the culture's first weekday, with no
		/// way to move to another month or pick a day, unlike the Infragistics calendar, whose
		/// users select dates in it; SelectedDayStyle and DayHeaderStyle are never applied.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			DateTime month = DateTime.Today;
			DateTime day = new DateTime(month.Year, month.Month, 1);
			if (Layout.ShowTitle)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
				writer.RenderBeginTag(HtmlTextWriterTag.Th);
				writer.Write(HttpUtility.HtmlEncode(month.ToString("Y", CultureInfo.CurrentCulture)));
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			int offset = ((int)day.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
			day = day.AddDays(-offset);
			for (int week = 0; week < 6; week++)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				for (int i = 0; i < 7; i++, day = day.AddDays(1))
				{
					Style style = day == DateTime.Today ? Layout.TodayDayStyle : day.Month != month.Month ? Layout.OtherMonthDayStyle : null;
					if (style != null)
						style.AddAttributesToRender(writer);
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					writer.Write(day.Day);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
			if (!string.IsNullOrEmpty(Layout.FooterFormat))
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				Layout.FooterStyle.AddAttributesToRender(writer);
				writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.Write(HttpUtility.HtmlEncode(string.Format(CultureInfo.CurrentCulture, Layout.FooterFormat, DateTime.Today)));
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
		}
	}

	public class CalendarLayout
	{
		public DateTime MinDate { get; set; }

		public DateTime MaxDate { get; set; }

		public bool ShowTitle { get; set; }

		public string FooterFormat { get; set; }

		public int DropDownYearsNumber { get; set; }

		public System.Web.UI.WebControls.Style Calendar { get; } = new System.Web.UI.WebControls.Style();

		public System.Web.UI.WebControls.Style DropDownStyle { get; } = new System.Web.UI.WebControls.Style();

		public TableItemStyle DayHeaderStyle { get; } = new TableItemStyle();

		public TableItemStyle FooterStyle { get; } = new TableItemStyle();

		public TableItemStyle SelectedDayStyle { get; } = new TableItemStyle();

		public TableItemStyle TodayDayStyle { get; } = new TableItemStyle();

		public TableItemStyle OtherMonthDayStyle { get; } = new TableItemStyle();
	}

	public class DateChooserClientSideEvents
	{
		public string InitializeDateChooser { get; set; }

		public string OnBlur { get; set; }
	}
}

namespace Infragistics.WebUI.WebSchedule.Util
{
	/// <summary>Applies the client state that a control posted back as XML attributes.</summary>
	public static class ClientStateXmlParser
	{
		/// <summary>Sets each attribute of the node on the target's property of the same name.</summary>
		public static void ProcessXmlData(Control control, XmlNode node, object target)
		{
			foreach (XmlAttribute attribute in node.Attributes)
			{
				PropertyDescriptor property = TypeDescriptor.GetProperties(target).Find(attribute.Name, false);
				if (property == null || property.IsReadOnly || !property.Converter.CanConvertFrom(typeof(string)))
					continue;
				property.SetValue(target, property.Converter.ConvertFromInvariantString(HttpUtility.UrlDecode(attribute.Value)));
			}
		}
	}
}

namespace Infragistics.WebUI.WebDropDown
{
	public enum BrowserTarget { Auto, UpLevel, DownLevel }

	public enum ExpandEffectType { NotSet, None }

	public class ExpandEffects
	{
		public int Duration { get; set; }

		public Color ShadowColor { get; set; }

		public ExpandEffectType Type { get; set; }
	}

	/// <summary>Images of the drop-down button: up, pressed, disabled.</summary>
	public class DropButton
	{
		public string ImageUrl1 { get; set; }

		public string ImageUrl2 { get; set; }

		public string ImageUrlDisabled { get; set; }
	}
}
