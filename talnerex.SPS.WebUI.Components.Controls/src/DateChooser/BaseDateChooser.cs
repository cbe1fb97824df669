using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

using Infragistics.WebUI.Shared.Util;
using Infragistics.WebUI.WebDropDown;
using Infragistics.WebUI.WebSchedule;

using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.DateChooser
{
	/// <summary>
	/// Overrides the Infragistics DateChooser and adds needed functionalitys.
	/// </summary>
	public class BaseDateChooser : WebDateChooser, IPostBackDataHandler
	{
		#region Members
		/// <summary>
		/// The temporary value to compare wi the current value
		/// </summary>
		internal object oldValue;
        #endregion Members

        #region Constructor
        /// <summary>
		/// Constructor
		/// </summary>
		public BaseDateChooser()
		{
			DropButton.ImageUrl1 = "igsch_xpblueup.gif";
			DropButton.ImageUrl2 = "igsch_xpbluedn.gif";
			DropButton.ImageUrlDisabled = @"/SPS/Images/igsch_xpblueupDisable.gif";
			NullDateLabel = string.Empty;
			Editable = true;
			CalendarLayout.ShowTitle = true;
			CalendarLayout.Calendar.CssClass = "datePickerCalendar";
            CalendarLayout.Calendar.BorderColor = ColorTranslator.FromHtml("#C2C3C6");
            CalendarLayout.DropDownStyle.BackColor = Color.White;
            CalendarLayout.DayHeaderStyle.BackColor = ColorTranslator.FromHtml("#EFF0F2");
			CalendarLayout.DayHeaderStyle.BorderColor = Color.White;
			CalendarLayout.DayHeaderStyle.Font.Bold = true;

			// in order to translate today is & selected date (from calendar)
			CalendarLayout.FooterFormat = GRM.GetString("BaseDateChooser.TodayIs") + ": {0:d}";
            CalendarLayout.FooterStyle.BackColor = ColorTranslator.FromHtml("#EFF0F2");

            CalendarLayout.SelectedDayStyle.BackColor = ColorTranslator.FromHtml("#FFE09D");
            CalendarLayout.SelectedDayStyle.ForeColor = ColorTranslator.FromHtml("#151D25");

            CalendarLayout.TodayDayStyle.BorderColor = ColorTranslator.FromHtml("#DB7507");

            CalendarLayout.OtherMonthDayStyle.ForeColor = ColorTranslator.FromHtml("#E8E8EA");
            

			DropDownStyle.Width = new Unit("100px");
			DropDownStyle.BackColor = Color.White;

			BrowserTarget = BrowserTarget.DownLevel;

			Section508Compliant = false;
			ExpandEffects.Duration = 10;
			ExpandEffects.Type = ExpandEffectType.None;
			ExpandEffects.ShadowColor = Color.LightGray;
		}

		/// <summary>
		/// Converts the value to local time
		/// </summary>
		public bool ConvertToLocalTime
		{
			get
			{
				// The first read stores true in view state, so local-time conversion is on unless
				// a caller turns it off.
				return (bool)(ViewState["_convertToLocalTime"] ?? (ViewState["_convertToLocalTime"] = true));
			}
			set
			{
				ViewState["_convertToLocalTime"] = value;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/GlobalControl.js", false);
			// One parser script per UI culture, for example date-de-DE.js for the culture name
			// de-DE.
			ScriptHelper.RegisterScriptFile(Page, string.Format("/SPS/Controls/BoundControls/GlobalDateParser/date-{0}.js", Thread.CurrentThread.CurrentUICulture.Name), false);

			JavaScriptFileName = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_webdropdown.js", this));
			JavaScriptFileNameCommon = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_shared.js", this));
			CalendarJavaScriptFileName = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_calendar.js", this));
			ImageDirectory = ClientScript.ResolveImageDirectory("", this);

			// Runs before base.OnPreRender so the style block and startup script are registered
			// while the page still accepts them.
			PerformRestyleHacks(CalendarLayout.Calendar.CssClass, "1px solid #C2C3C6", "/SPS/Images/DatePickerHeaderBkg.gif");
			
			base.OnPreRender(e);
		}

		private void PerformRestyleHacks(string calendarCssClass, string border, string headerBackgroundImage)
		{
			string ieCssHacks = string.Format(@"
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
				</style>", calendarCssClass, border, headerBackgroundImage);
			// The fixed key means only the first date chooser on a page registers this block;
			// later ones pass their own arguments but are ignored.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "datePickerCalendarRestyleCSS", ieCssHacks, false);

			string ieScriptHacks = string.Format(@"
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
				}});", calendarCssClass, border, headerBackgroundImage);
			// Uses the same single-key rule as the style block, so the script runs once per page
			// and covers every chooser that shares the CSS class.
			Page.ClientScript.RegisterStartupScript(GetType(), "datePickerCalendarRestyleJS", ieScriptHacks, true);
		}

		/// <summary>
		/// Overrides the Infragistics.WebUI.WebSchedule.WebDateChooser.ReadOnly property.
		/// </summary>
		public virtual bool ReadOnly
		{
			get
			{
				return base.ReadOnly;
			}
			set
			{
				base.ReadOnly = value;
				// A read-only chooser is also disabled, so setting ReadOnly back to false enables
				// it again.
				Enabled = !value;
			}
		}

		/// <summary>
		/// If the value is changed, this method will validate if the selected value differs from the
		/// original one and trigger the PropertyChanged event if necessary.
		/// </summary>
		/// <param name="newVal">
		/// The new value
		/// </param>
		/// <param name="oldVal">
		/// The old value
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the new value should be saved; otherwise, <see langword="false"/>
		/// </returns>
		public override bool OnValueChanged(object newVal, object oldVal)
		{
			if (ConvertToLocalTime)
			{
				if (newVal != null)
					Value = ConvertHelper.LocalTimeToUTC((DateTime)newVal);
				else
					Value = null;

                // Only the calendar date is compared, so a change in time of day alone is not
                // treated as a change.
                if (newVal is DateTime && oldValue is DateTime && ConvertHelper.LocalTimeToUTC((DateTime)newVal).Date == ((DateTime)oldValue).Date)
                {
                    return false;
                }

				// The override compares against the oldValue field captured in LoadPostData; the
				// oldVal argument is not used.
				return base.OnValueChanged(
					newVal is DateTime ? ConvertHelper.LocalTimeToUTC((DateTime)newVal) : newVal,
					oldValue);
			}
			// else
            if (newVal is DateTime && oldValue is DateTime && ((DateTime)newVal).Date == ((DateTime)oldValue).Date)
            {
                return false;
            }
			return base.OnValueChanged(newVal, oldValue);
		}

		/// <summary>
		/// Renders the date picker to the specified <see cref="T:System.Web.UI.HtmlTextWriter"/> object,
		/// which writes the content to be rendered on the client.
		/// </summary>
		/// <param name="writer">
		/// The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.
		/// </param>
		public override void RenderControl(HtmlTextWriter writer)
		{
			if (ConvertToLocalTime && Value is DateTime)
			{
				// The stored UTC value is swapped to local time before rendering; it stays local
				// until a later postback converts it again.
				Value = ConvertHelper.UTCtoLocalTime((DateTime)Value);
			}
			base.RenderControl(writer);
		}
		#endregion Constructor

		#region Private Methods
		/// <summary>
		/// When implemented by a class, processes postback data for an ASP.NET server control.
		/// </summary>
		/// <returns>
		/// true if the server control's state changes as a result of the postback; otherwise, false.
		/// </returns>
		/// <param name="postDataKey">The key identifier for the control. </param><param name="values">The collection of all incoming name values. </param>
		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection values)
		{
			bool retVal = false;
			// The calendar state is posted in a hidden field named after the UniqueID, not under
			// postDataKey.
			string val = values[UniqueID + "_hidden"];

			if (string.IsNullOrEmpty(val))
			{
				return false;
			}

			// Captured before parsing, so RaisePostDataChangedEvent can compare against the value
			// that was in place before this postback.
			oldValue = Value;

			// Url decode the string
			try
			{
				val = HttpUtility.UrlDecode(val);
				if (val == null)
				{
					return false;
				}
				val = val.Trim();
			}
			catch (Exception)
			{
				return false;
			}

			// Load the data into an xml document
			XmlDocument document = null;
			try
			{
				document = new XmlDocument();
				document.LoadXml(val);
			}
			catch
			{
			}
			if (document == null || !document.HasChildNodes)
			{
				return false;
			}

			// Continue processing the calendar data
			XmlNode node = document.FirstChild;
			// Skips leading nodes, such as an XML declaration, until the DateChooser element is
			// reached.
			for (; node != null && node.Name != "DateChooser"; node = node.NextSibling) { }
			if (node != null && node.Name == "DateChooser" && node.Attributes != null)
			{
				try
				{
					// Check the minimum date for a change
					if (node.Attributes["MinDate"] != null)
					{
						DateTime calendarMinDate = PostStringToDate(HttpUtility.UrlDecode(node.Attributes["MinDate"].Value));
						if (!MinDate.Equals(calendarMinDate))
						{
							MinDate = calendarMinDate;
						}
						// Each handled attribute is removed so that ClientStateXmlParser does not
						// apply it a second time.
						node.Attributes.Remove(node.Attributes["MinDate"]);
					}

					// Check the maximum date for a change
					if (node.Attributes["MaxDate"] != null)
					{
						DateTime calendarMaxDate = PostStringToDate(HttpUtility.UrlDecode(node.Attributes["MaxDate"].Value));
						if (!MaxDate.Equals(calendarMaxDate))
						{
							MaxDate = calendarMaxDate;
						}
						node.Attributes.Remove(node.Attributes["MaxDate"]);
					}

					// Calculate the new value and set it if necessary
					if (node.Attributes["Value"] != null)
					{
						DateTime calendarValue = PostStringToDate(HttpUtility.UrlDecode(node.Attributes["Value"].Value));
						// An unparsable or missing date comes back as MinValue and is treated as
						// cleared; the change is reported only if a date was set before.
						if (calendarValue.Equals(DateTime.MinValue))
						{
							if (!IsNull(oldValue))
							{
								retVal = true;
								Value = null;
							}
						}
						else if (!AreEqual(ConvertHelper.LocalTimeToUTC(calendarValue), oldValue))
						{
							retVal = true;
							Value = calendarValue;
						}
						node.Attributes.Remove(node.Attributes["Value"]);
					}

					// Remaining attributes are handled by the Infragistics parser; any exception
					// from here is swallowed and leaves retVal as already set.
					Infragistics.WebUI.WebSchedule.Util.ClientStateXmlParser.ProcessXmlData(this, node, this);
				}
				catch
				{
				}
			}
			return retVal;
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Checks whether an object represents a "Null" value.
		/// </summary>
		/// <param name="o">
		/// The object to examine
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the specified <see cref="Object"/> represents <see langword="DBNull"/> or null; otherwise, <see langword="false"/>
		/// </returns>
		private static bool IsNull(object o)
		{
			if (o is DateTime)
			{
				DateTime date = (DateTime)o;
				DateTime minValue = DateTime.MinValue;
				// Treats 1 January of year 1 at any time of day as empty, not only the exact
				// MinValue.
				return minValue.Equals(date) || (date.Year == 1 && date.Month == 1 && date.Day == 1);
			}
			return (o == null || string.Empty.Equals(o) || o is DBNull || (o is INullable && ((INullable)o).IsNull));
		}

		/// <summary>
		/// Converts a string into a date based on the "yyyyxMxd" format.
		/// </summary>
		/// <param name="postedValue">
		/// The string to convert
		/// </param>
		/// <returns>
		/// The converted string as <see cref="DateTime"/> if the specified <see cref="string"/> was valid; otherwise, <see cref="DateTime.MinValue"/>
		/// </returns>
		private static DateTime PostStringToDate(string postedValue)
		{
			// Five characters is the shortest string of the form "1x1x1".
			if (postedValue != null && postedValue.Length >= 5)
			{
				// Example: "2024x3x15" becomes 15 March 2024, and parts after the third are
				// ignored. An unparsable part or out-of-range date gives MinValue.
				string[] dateParts = postedValue.Trim().Split('x');
				if (dateParts.Length > 2)
				{
					try
					{
						return new DateTime(Convert.ToInt32(dateParts[0]),
							Convert.ToInt32(dateParts[1]),
							Convert.ToInt32(dateParts[2]));
					}
					catch (ArgumentOutOfRangeException)
					{
					}
					catch (FormatException)
					{
					}
				}
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Compares the specified values.
		/// </summary>
		/// <param name="val1">
		/// The first value.
		/// </param>
		/// <param name="val2">
		/// The second value.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the specified values are equal; otherwise, <see langword="false"/>.
		/// </returns>
		private bool AreEqual(object val1, object val2)
		{
			// Nulls become MinValue, so two empty values compare equal, and an empty value never
			// equals a real date.
			val1 = ConvertToDateOrNull(val1, false);
			val2 = ConvertToDateOrNull(val2, false);

			// Get DateTime objects
			DateTime date1 = val1 is DateTime ? (DateTime)val1 : DateTime.MinValue;
			DateTime date2 = val2 is DateTime ? (DateTime)val2 : DateTime.MinValue;

			// Check if the dates are equal except for the time
			return (date1.Year == date2.Year
				&& date1.Month == date2.Month
				&& date1.Day == date2.Day);
		}

		/// <summary>
		/// Converts the specified string to a <see cref="DateTime"/> value.
		/// </summary>
		/// <param name="val">
		/// The value to convert
		/// </param>
		/// <param name="fix">
		/// If set to <see langword="true"/> the value is fixed with
		/// the <see cref="ValidateLimits"/> method; otherwise, <see langword="false"/>
		/// </param>
		/// <returns>
		/// The converted <see cref="DateTime"/> value if the conversion
		/// succeeds; otherwise, <see langword="null"/>
		/// </returns>
		/// <exception cref="DateFormatException">
		/// Thrown when the specified value can't be parsed to a <see cref="DateTime"/> value
		/// </exception>
		private object ConvertToDateOrNull(object val, bool fix)
		{
			if (IsNull(val))
			{
				if (!fix || AllowNull)
				{
					return null;
				}
				// When fixing and nulls are not allowed, an empty value is replaced by the current
				// time, clamped to the limits.
				return ValidateLimits(DateTime.Now);
			}
			if (val is DateTime)
			{
				if (fix)
				{
					val = ValidateLimits((DateTime)val);
				}
				return val;
			}
			string text = val.ToString().Trim();
			if (text.Length > 0)
			{
				if (text.Equals(NullDateLabel.Trim()))
				{
					if (fix && !AllowNull)
					{
						return ValidateLimits(DateTime.Now);
					}
					return null;
				}
				try
				{
					// Parsed with the current thread culture, not the UI culture used to pick the
					// client parser script.
					DateTime time = DateTime.Parse(text, Culture);
					if (fix)
					{
						time = ValidateLimits(time);
					}
					return time;
				}
				catch
				{
					// Any parse failure turns into DateFormatException, which carries the text
					// that failed.
					throw new DateFormatException(text);
				}
			}
			if (fix && !AllowNull)
			{
				return ValidateLimits(DateTime.Now);
			}
			return null;
		}
		#endregion Private & Protected Methods

		#region Public Properties
		internal CultureInfo Culture
		{
			get
			{
				return Thread.CurrentThread.CurrentCulture;
			}
		}
		#endregion Public Properties

		#region Private Methods
		/// <summary>
		/// Checks if the specified date lies between the MaxDate and MinDate and returns the
		/// corrected value
		/// </summary>
		/// <param name="date">
		/// The date to check
		/// </param>
		/// <returns>
		/// The corrected date
		/// </returns>
		private DateTime ValidateLimits(DateTime date)
		{
			DateTime minDate = MinDate;
			// A MinDate or MaxDate equal to MinValue means that side has no limit. Dates below
			// MinDate's midnight return MinDate unchanged.
			if (!minDate.Equals(DateTime.MinValue) && (date < new DateTime(minDate.Year, minDate.Month, minDate.Day)))
			{
				return minDate;
			}
			minDate = MaxDate;
			// The upper bound is MaxDate at 23:59:59.999, so any time on the MaxDate day is within
			// range.
			if (!minDate.Equals(DateTime.MinValue) && (date > new DateTime(minDate.Year, minDate.Month, minDate.Day, 0x17, 0x3b, 0x3b, 0x3e7)))
			{
				return minDate;
			}
			return date;
		}

        /// <summary>
        /// When implemented by a class, signals the server control to notify the ASP.NET application that the state of the control has changed.
        /// </summary>
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            // When the base accepts the change, the value is set back to oldValue.
            if (OnValueChanged(Value, oldValue))
            {
                // restore old value
                Value = oldValue;
            }
        }
		#endregion Private Methods
    } // End of Class BaseDateChooser
} // End of Namespace talnerex.SPS.WebUI.Components.Controls.DateChooser
