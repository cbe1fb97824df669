/*
 * Wraps a third-party date-time editor and drop-down calendar into one server control that keeps
 * its stored values in UTC and shows them in local time. On render, the two base classes swap
 * their value and bounds to local time and then put the UTC values back, so server state stays in
 * UTC. When the user edits, DateTimeChooser converts the posted local time back to UTC. It raises
 * ValueChange only when the UTC value actually differs. PreRender registers the client scripts
 * that link the editor to the calendar, unless the control sits in a print view, which renders
 * plain text instead.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.WebDataInput;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.DateChooser
{
	public class BaseDateTimeEdit : WebDateTimeEdit
	{
		/// <summary>
		/// Defaults to true: the first read stores true in ViewState, so later reads and postbacks
		/// see the same value.
		/// </summary>
		public bool ConvertToLocalTime
		{
			get
			{
				object _ConvertToLocalTime = ViewState["_convertToLocalTime"];
				if (_ConvertToLocalTime == null)
				{
					_ConvertToLocalTime = ViewState["_convertToLocalTime"] = true;
				}
				return (bool)_ConvertToLocalTime;
			}
			set
			{
				ViewState["_convertToLocalTime"] = value;
			}
		}

		/// <summary>
		/// Clamps a DateTime value into the MinValue to MaxValue range before the base load runs; a
		/// value that is not a DateTime, such as null, is left untouched.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			if (this.Value is DateTime && (DateTime)Value < MinValue)
				Value = MinValue;
			if (this.Value is DateTime && (DateTime)Value > MaxValue)
				Value = MaxValue;
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/GlobalControl.js", false);
			base.OnPreRender(e);
		}

		/// <summary>
		/// Converts the value and both bounds to local time only for this render call, then
		/// restores the UTC originals, so server code and the next postback keep seeing UTC.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			DateTime? convertedDate = null;
			if (this.Value is DateTime)
			{
				convertedDate = (DateTime)this.Value;
			}
			if (ConvertToLocalTime && this.Value is DateTime)
			{
				Value = ConvertHelper.UTCtoLocalTime((DateTime)this.Value);
			}

			DateTime maxValue = this.MaxValue;
			DateTime minValue = this.MinValue;

			if (ConvertToLocalTime)
			{
				MaxValue = ConvertHelper.UTCtoLocalTime(MaxValue);
				MinValue = ConvertHelper.UTCtoLocalTime(MinValue);
			}

			base.RenderControl(writer);

			MaxValue = maxValue;
			MinValue = minValue;

			// Only a DateTime was saved, so a null or DBNull value is never reassigned here.
			if (convertedDate.HasValue)
			{
				Value = convertedDate;
			}
		}
	}

	public class BaseWebCalendar : Infragistics.WebUI.WebSchedule.WebCalendar
	{
		public bool ConvertToLocalTime
		{
			get
			{
				object _ConvertToLocalTime = ViewState["_convertToLocalTime"];
				if (_ConvertToLocalTime == null)
				{
					_ConvertToLocalTime = ViewState["_convertToLocalTime"] = true;
				}
				return (bool)_ConvertToLocalTime;
			}
			set
			{
				ViewState["_convertToLocalTime"] = value;
			}
		}

		/// <summary>
		/// Same render-only UTC-to-local swap as the editor, applied to the calendar's selectable
		/// date bounds.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			DateTime maxDate = this.Layout.MaxDate;
			DateTime minDate = this.Layout.MinDate;

			if (ConvertToLocalTime)
			{
				Layout.MaxDate = ConvertHelper.UTCtoLocalTime(Layout.MaxDate);
				Layout.MinDate = ConvertHelper.UTCtoLocalTime(Layout.MinDate);
			}

			base.RenderControl(writer);

			Layout.MaxDate = maxDate;
			Layout.MinDate = minDate;
		}
	}

	/// <summary>
	/// Composite of the editor and calendar; the calendar is hidden on the client until the
	/// drop-down script opens it.
	/// </summary>
	public class DateTimeChooser : CompositeControl
	{
		private readonly BaseDateTimeEdit dateTimeEditor = new BaseDateTimeEdit();
		protected readonly BaseWebCalendar dateChooser = new BaseWebCalendar();

		private ValueChangeHandler _valueChangeHandler;

		public BaseDateTimeEdit DateTimeEditor
		{
			get
			{
				return this.dateTimeEditor;
			}
		}

		public BaseWebCalendar DateCalendar
		{
			get
			{
				return this.dateChooser;
			}
		}

		#region Constructor

		/// <summary>
		/// The calendar bounds are copied from the editor's range, so both controls allow the same
		/// span of dates.
		/// </summary>
		public DateTimeChooser()
		{
			dateTimeEditor.MinValue = new DateTime(1900, 1, 1);
			dateTimeEditor.MaxValue = new DateTime(2100, 1, 1);

			dateTimeEditor.Width = System.Web.UI.WebControls.Unit.Percentage(100.0);
			dateTimeEditor.DataMode = Infragistics.WebUI.WebDataInput.DateDataMode.DateTime;
			dateTimeEditor.EditModeFormat = "g";
			// ID is not yet set while the constructor runs; CreateChildControls later assigns the
			// final child IDs.
			dateTimeEditor.ID = ID + "_DateTimeEditor";
			dateTimeEditor.Nullable = true;

			dateChooser.BackColor = System.Drawing.Color.White;
			//the name of the month, the year, and the < and > navigation buttons.
			dateChooser.Layout.ShowTitle = true;
			dateChooser.Layout.Calendar.CssClass = "datePickerCalendar";
			dateChooser.Layout.Calendar.BorderColor = ColorTranslator.FromHtml("#C2C3C6");
			dateChooser.Layout.MinDate = dateTimeEditor.MinValue;
			dateChooser.Layout.MaxDate = dateTimeEditor.MaxValue;
			dateChooser.Layout.DropDownStyle.BackColor = Color.White;
			dateChooser.Layout.DayHeaderStyle.BackColor = ColorTranslator.FromHtml("#EFF0F2");
			dateChooser.Layout.DayHeaderStyle.BorderColor = Color.White;
			dateChooser.Layout.DayHeaderStyle.Font.Bold = true;
			dateChooser.Layout.FooterFormat = GRM.GetString("BaseDateChooser.TodayIs") + ": {0:d}";
			dateChooser.Layout.FooterStyle.BackColor = ColorTranslator.FromHtml("#EFF0F2");
			dateChooser.Layout.SelectedDayStyle.BackColor = ColorTranslator.FromHtml("#FFE09D");
			dateChooser.Layout.SelectedDayStyle.ForeColor = ColorTranslator.FromHtml("#151D25");
			dateChooser.Layout.TodayDayStyle.BorderColor = ColorTranslator.FromHtml("#DB7507");
			dateChooser.Layout.OtherMonthDayStyle.ForeColor = ColorTranslator.FromHtml("#E8E8EA");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Read-only also disables the editor, and it stops OnPreRender from registering the
		/// drop-down calendar script.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return dateTimeEditor.ReadOnly;
			}
			set
			{
				dateTimeEditor.ReadOnly = value;
				dateTimeEditor.Enabled = !value;
			}
		}

		/// <summary>
		/// The setter pushes the flag to both children. On first read, the getter also sets both
		/// children to true, keeping all three in step.
		/// </summary>
		public bool ConvertToLocalTime
		{
			get
			{
				object _convertToLocalTime = ViewState["_convertToLocalTime"];
				if (_convertToLocalTime == null)
				{
					dateChooser.ConvertToLocalTime = dateTimeEditor.ConvertToLocalTime = true;
					_convertToLocalTime = ViewState["_convertToLocalTime"] = true;
				}

				return (bool)_convertToLocalTime;
			}
			set
			{
				ViewState["_convertToLocalTime"] = value;
				dateTimeEditor.ConvertToLocalTime = value;
				dateChooser.ConvertToLocalTime = value;
			}
		}

		#endregion

		#region Events

		protected override void OnInit(EventArgs e)
		{
			dateTimeEditor.ValueChange += SpsDateTimeChooser_ValueChanged;
			base.OnInit(e);
		}

		/// <summary>
		/// Forwards to subscribers only when OnValueChanged reports a real change.
		/// </summary>
		private void SpsDateTimeChooser_ValueChanged(object sender, ValueChangeEventArgs e)
		{
			if (OnValueChanged(sender, e) && _valueChangeHandler != null)
			{
				_valueChangeHandler(sender, e);
			}
		}

		/// <summary>
		/// With conversion on, the posted value is local time: it is stored back as UTC (null
		/// becomes DBNull) and compared in UTC against e.OldValue. For example, at UTC+2 a posted
		/// 12:00 becomes 10:00; if the old value was 10:00, this returns false. A change to or from
		/// null always counts as changed.
		/// </summary>
		protected virtual bool OnValueChanged(object sender, ValueChangeEventArgs e)
		{
			if (ConvertToLocalTime)
			{
				Value = e.Value == null ? DBNull.Value : (object)ConvertHelper.LocalTimeToUTC((DateTime)e.Value);
				return !(e.Value is DateTime && e.OldValue is DateTime) || ConvertHelper.LocalTimeToUTC((DateTime)e.Value) != (DateTime)e.OldValue;
			}
			else
			{
				return !(e.Value is DateTime && e.OldValue is DateTime) || (DateTime)e.Value != (DateTime)e.OldValue;
			}
		}

		/// <summary>
		/// The fixed child IDs matter: the client setEnabled and setValue scripts look up the
		/// editor by this control's id plus "_TimeEditor".
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			Controls.Add(this.dateTimeEditor);
			Controls.Add(this.dateChooser);
			dateTimeEditor.ButtonsAppearance.CustomButtonDisplay = ButtonDisplay.OnMouseOver;
			dateChooser.ID = "DateChooser";
			dateTimeEditor.ID = "TimeEditor";
		}

		protected override void OnPreRender(EventArgs e)
		{
			// In print view only the base PreRender runs, so no client scripts are emitted for
			// printed output.
			if (Valnonex.Web.UI.Controls.Utility.PrintViewHelper.IsContainerForPrint(this))
			{
				base.OnPreRender(e);
				return; // Prevents scripts from printview.
			}

			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/GlobalControl.js", false);
			// Loads the date parser script for the current UI culture, for example a file ending
			// in date-de-DE.js.
			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/GlobalDateParser/date-" + Thread.CurrentThread.CurrentUICulture.Name + ".js", false);

			dateChooser.Attributes.CssStyle.Add("display", "none");

			// Browsers not listed keep their default display style.
			switch (ClientRequestHelper.GetBrowser(Page))
			{
				case ClientRequestHelper.Browser.FireFox:
				case ClientRequestHelper.Browser.MozillaOther:
					Style.Add("display", "-moz-inline-box");
					break;
				case ClientRequestHelper.Browser.IE:
					Style.Add("display", "inline-block");
					break;
			}

			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/DateChooser/DateTimeChooser.js", false);

			dateTimeEditor.ClientSideEvents.Initialize = InitScript;

			// The two client IDs are passed as one space-separated string; the call waits for
			// window load, and the key includes ClientID so every instance registers its own
			// block.
			if (!ReadOnly)
			{
				string script = string.Format(@"
					$(window).load(function(){{
						ig_initDropCalendar('{0} {1}');
					}});", dateChooser.ClientID, dateTimeEditor.ClientID);

				ScriptManager.RegisterClientScriptBlock(this, GetType(), "pageLoad_Dropdown_" + this.ClientID, script, true);
			}

			// Adds setEnabled to this control's client object. It enables the inner editor and
			// swaps the button cell's class, because the editor's own setEnabled leaves that
			// cell's color unchanged.
			string setEnabledScript = string.Format(@"
				{0}.setEnabled = function(value)
				{{
					igedit_getById(this.id+ ""_TimeEditor"").setEnabled(value);
					var cellWithButton = document.getElementById(this.id + ""_TimeEditor_b0"");
					//ig setEnabled does not change color of td;
					if(value)
					{{
						cellWithButton.className = this.id + ""_TimeEditor0"";
					}}
					else
					{{
						cellWithButton.className = this.id + ""_TimeEditor3"";
					}}
				}};", ClientID);

			ScriptManager.RegisterStartupScript(this, GetType(), "DateTimeChoser_setEnabled_" + ClientID, setEnabledScript, true);

			// Adds setValue to this control's client object so client code can set the date
			// through the composite.
			string setValueScript = string.Format(@"
				{0}.setValue = function(value)
				{{
					igedit_getById(this.id+ ""_TimeEditor"").setValue(value);
				}};", ClientID);

			ScriptManager.RegisterStartupScript(this, GetType(), "DateTimeChoser_setValue_" + ClientID, setValueScript, true);

			PerformRestyleHacks(dateChooser.Layout.Calendar.CssClass, "1px solid #C2C3C6", "/SPS/Images/DatePickerHeaderBkg.gif");

			base.OnPreRender(e);
		}

		/// <summary>
		/// The CSS and fallback script use fixed keys per type, so with several choosers on a page
		/// they are registered once and styled through the shared calendar CSS class. The script
		/// applies the same rules only when IE runs without the standard box model.
		/// </summary>
		private void PerformRestyleHacks(string calendarCssClass, string border, string headerBackgroundImage)
		{
			string css = string.Format(@"
				<style type=""text/css"">
					table.{0} tr:first-child td>table.{0} {{
						border-bottom: {1};
						background-repeat: repeat-x;
						background-image: url({2});
						background-size: contain;
					}}
					table.{0} tr:first-child td>table.{0} tr:first-child td:first-child {{
						border-right: {1};
					}}
					table.{0} tr:first-child td>table.{0} tr:first-child td:last-child {{
						border-left: {1};
					}}
					font[face=""Webdings""] {{
						font-family: Webdings;
					}}
				</style>",
				calendarCssClass,
				border,
				headerBackgroundImage);

			Page.ClientScript.RegisterClientScriptBlock(GetType(), "datePickerCalendarRestyleCSS", css, false);

			string script = string.Format(@"
				$(function() {{
					// Check that compatibility mode is enabled
					if ($.browser.msie && !$.support.boxModel) {{
						var header = $('table.{0} tr:first-child td>table.{0}');
						header.css({{
							'border-bottom': '{1}',
							'background-image': 'url({2})'
						}});
						header.find('tr:first-child td:first-child').css('border-right', '{1}'); // prev
						header.find('tr:first-child td:last-child').css('border-left', '{1}'); // next
						header.find('font[face=""Webdings""]').css('font-family', 'Webdings');
					}}
				}});",
				calendarCssClass,
				border,
				headerBackgroundImage);

			Page.ClientScript.RegisterStartupScript(GetType(), "datePickerCalendarRestyleJS", script, true);
		}

		/// <summary>
		/// A print-view container gets a plain text div instead of the interactive controls.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (Valnonex.Web.UI.Controls.Utility.PrintViewHelper.IsContainerForPrint(this))
			{
				RenderPrintView(writer);
			}
			else
			{
				base.Render(writer);
			}
		}

		/// <summary>
		/// Converts the stored UTC value to local time whatever ConvertToLocalTime is set to; a
		/// value that is not a DateTime renders an empty div.
		/// </summary>
		private void RenderPrintView(TextWriter writer)
		{
			var divPanel = new HtmlGenericControl("div");
			divPanel.Attributes["class"] = "dateTimeChooserPrintView";
			divPanel.InnerText = !(this.Value is DateTime) ? string.Empty : ConvertHelper.UTCtoLocalTime((DateTime)this.Value).ToString();

			var sb = new StringBuilder();
			var tempWriter = new HtmlTextWriter(new StringWriter(sb));
			divPanel.RenderControl(tempWriter);

			writer.Write(sb.ToString());
		}

		/// <summary>
		/// Subscribers are kept in _valueChangeHandler and called only through
		/// SpsDateTimeChooser_ValueChanged.
		/// </summary>
		public event ValueChangeHandler ValueChange
		{
			add
			{
				this._valueChangeHandler += value;
			}
			remove
			{
				this._valueChangeHandler -= value;
			}
		}

		/// <summary>
		/// The getter returns the editor's stored value, which this control keeps in UTC when
		/// conversion is on. The setter turns conversion off on both children during the assignment
		/// and then restores the previous flag, including its ViewState entry.
		/// </summary>
		public object Value
		{
			get
			{
				return dateTimeEditor.Value;
			}
			set
			{
				bool _tempConvertToLocalTime = this.ConvertToLocalTime;
				ConvertToLocalTime = false;
				dateTimeEditor.Value = value;
				ConvertToLocalTime = _tempConvertToLocalTime;
			}
		}

		/// <summary>
		/// Assigned to the editor's client Initialize event in OnPreRender; it passes this
		/// control's ClientID to DateTimeChooserInitialized as a bare identifier.
		/// </summary>
		protected virtual string InitScript
		{
			get
			{
				return "$(function(){{DateTimeChooserInitialized(" + this.ClientID + ");}});";
			}
		}

		#endregion
	}
}
