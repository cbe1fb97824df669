// Stand-in for the Infragistics.WebUI.WebDataInput edit controls (Infragistics NetAdvantage for ASP.NET), which no registry serves.
// A text input whose posted text is parsed into Value; a change raises ValueChange, and a
// handler that cancels it keeps the old value.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebDataInput
{
	public delegate void ValueChangeHandler(object sender, ValueChangeEventArgs e);

	public class WebTextEdit : WebControl, IPostBackDataHandler
	{
		private object _oldValue;

		public WebTextEdit()
			: base(HtmlTextWriterTag.Span)
		{
		}

		public event ValueChangeHandler ValueChange;

		public object Value
		{
			get { return ViewState["Value"]; }
			set { ViewState["Value"] = value; }
		}

		public string Text
		{
			get { return FormatValue(Value); }
			set { Value = ParseText(value); }
		}

		public bool ReadOnly { get; set; }

		public int MaxLength { get; set; }

		public HorizontalAlign HorizontalAlign { get; set; }

		public EditClientSideEvents ClientSideEvents { get; } = new EditClientSideEvents();

		public ButtonsAppearance ButtonsAppearance { get; } = new ButtonsAppearance();

		public EditBorderDetails BorderDetails { get; } = new EditBorderDetails();

		protected virtual object ParseText(string text)
		{
			return text;
		}

		protected virtual string FormatValue(object value)
		{
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				Page.RegisterRequiresPostBack(this);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[UniqueID + "_value"];
			if (posted == null || ReadOnly || !Enabled)
				return false;
			object value = ParseText(posted);
			if (Equals(value, Value))
				return false;
			_oldValue = Value;
			Value = value;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
			var e = new ValueChangeEventArgs(Value, _oldValue);
			if (ValueChange != null)
				ValueChange(this, e);
			if (e.Cancel)
				Value = _oldValue;
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_value");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "_value");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			if (ReadOnly)
				writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
			if (!Enabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			if (MaxLength > 0)
				writer.AddAttribute(HtmlTextWriterAttribute.Maxlength, MaxLength.ToString(CultureInfo.InvariantCulture));
			if (HorizontalAlign != HorizontalAlign.NotSet)
				writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, HorizontalAlign.ToString().ToLowerInvariant());
			BorderDetails.AddStyles(writer);
			if (!string.IsNullOrEmpty(ClientSideEvents.Blur))
				writer.AddAttribute("onblur", string.Format("{0}('{1}', event);", ClientSideEvents.Blur, ClientID));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (!string.IsNullOrEmpty(ButtonsAppearance.CustomButtonImageUrl))
			{
				ButtonsAppearance.ButtonStyle.AddAttributesToRender(writer);
				writer.AddAttribute(HtmlTextWriterAttribute.Src, Enabled ? ButtonsAppearance.CustomButtonImageUrl : ButtonsAppearance.CustomButtonDisabledImageUrl ?? ButtonsAppearance.CustomButtonImageUrl);
				if (!string.IsNullOrEmpty(ClientSideEvents.CustomButtonPress) && Enabled)
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format("{0}('{1}', event);", ClientSideEvents.CustomButtonPress, ClientID));
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			if (!string.IsNullOrEmpty(ClientSideEvents.Initialize))
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Script);
				writer.Write("{0}('{1}');", ClientSideEvents.Initialize, ClientID);
				writer.RenderEndTag();
			}
		}
	}

	/// <summary>A number edit: the text is parsed and shown in the edit's culture.</summary>
	public class WebNumericEdit : WebTextEdit
	{
		public NumericDataMode DataMode { get; set; }

		public MinDecimalPlaces MinDecimalPlaces { get; set; }

		public bool SpinWrap { get; set; }

		public CultureInfo Culture { get; set; }

		protected override object ParseText(string text)
		{
			decimal value;
			if (string.IsNullOrWhiteSpace(text))
				return null;
			return decimal.TryParse(text, NumberStyles.Any, Culture ?? CultureInfo.CurrentCulture, out value) ? (object)value : Value;
		}

		protected override string FormatValue(object value)
		{
			if (value == null || value == DBNull.Value)
				return string.Empty;
			string format = (DataMode == NumericDataMode.Currency ? "C" : "N") + (int)MinDecimalPlaces;
			return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(format, Culture ?? CultureInfo.CurrentCulture);
		}
	}

	public class WebCurrencyEdit : WebNumericEdit
	{
		public WebCurrencyEdit()
		{
			DataMode = NumericDataMode.Currency;
			MinDecimalPlaces = MinDecimalPlaces.Two;
		}
	}

	/// <summary>A date edit: the text is parsed in the current culture and kept within MinValue and MaxValue.</summary>
	public class WebDateTimeEdit : WebTextEdit
	{
		public DateTime MinValue { get; set; }

		public DateTime MaxValue { get; set; }

		public bool Nullable { get; set; }

		public DateDataMode DataMode { get; set; }

		public string EditModeFormat { get; set; }

		public string DisplayModeFormat { get; set; }

		protected override object ParseText(string text)
		{
			DateTime date;
			if (string.IsNullOrWhiteSpace(text))
				return Nullable ? null : Value;
			if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
				return Value;
			if (DataMode == DateDataMode.Date)
				date = date.Date;
			if (MinValue != DateTime.MinValue && date < MinValue)
				date = MinValue;
			if (MaxValue != DateTime.MinValue && date > MaxValue)
				date = MaxValue;
			return date;
		}

		protected override string FormatValue(object value)
		{
			return value is DateTime ? ((DateTime)value).ToString(string.IsNullOrEmpty(EditModeFormat) ? "g" : EditModeFormat, CultureInfo.CurrentCulture) : string.Empty;
		}
	}

	public class ValueChangeEventArgs : EventArgs
	{
		public ValueChangeEventArgs(object value, object oldValue)
		{
			Value = value;
			OldValue = oldValue;
		}

		public object Value { get; private set; }

		public object OldValue { get; private set; }

		public bool Cancel { get; set; }
	}

	public class EditClientSideEvents
	{
		public string Blur { get; set; }

		public string CustomButtonPress { get; set; }

		public string Initialize { get; set; }
	}

	public class ButtonsAppearance
	{
		public System.Web.UI.WebControls.Style ButtonStyle { get; } = new System.Web.UI.WebControls.Style();

		public ButtonDisplay CustomButtonDisplay { get; set; }

		public string CustomButtonImageUrl { get; set; }

		public string CustomButtonHoverImageUrl { get; set; }

		public string CustomButtonPressedImageUrl { get; set; }

		public string CustomButtonDisabledImageUrl { get; set; }
	}

	public class EditBorderDetails
	{
		public Unit WidthTop { get; set; }

		public Unit WidthBottom { get; set; }

		public Unit WidthLeft { get; set; }

		public Unit WidthRight { get; set; }

		public void Reset()
		{
			WidthTop = WidthBottom = WidthLeft = WidthRight = Unit.Empty;
		}

		internal void AddStyles(HtmlTextWriter writer)
		{
			if (!WidthTop.IsEmpty) writer.AddStyleAttribute("border-top-width", WidthTop.ToString());
			if (!WidthBottom.IsEmpty) writer.AddStyleAttribute("border-bottom-width", WidthBottom.ToString());
			if (!WidthLeft.IsEmpty) writer.AddStyleAttribute("border-left-width", WidthLeft.ToString());
			if (!WidthRight.IsEmpty) writer.AddStyleAttribute("border-right-width", WidthRight.ToString());
		}
	}

	public enum DateDataMode { Date, DateTime }

	public enum NumericDataMode { Decimal, Currency }

	public enum MinDecimalPlaces { Zero, One, Two, Three, Four, Five, Six }

	public enum ButtonDisplay { None, OnMouseOver, Always }
}
