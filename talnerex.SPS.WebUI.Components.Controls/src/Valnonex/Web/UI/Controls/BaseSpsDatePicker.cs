/*
 * Date picker bound to a data object value, with its kind fixed on each request. OnInit calls the
 * virtual CreateDatePicker before the base init, and subclasses override it and FormatValueToPrint
 * to set Mode to date, date-time or time. When ReadOnly, posted data is ignored and Render writes
 * the selected value as encoded text in the print format. Otherwise a posted change reaches
 * OnValueChanged through the post-data interface.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using Telerik.Web.UI;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Date picker of the bound controls: a date, date-time or time picker (CreateDatePicker), read-only as
    /// plain text in the print format, reporting a posted change through OnValueChanged.
    /// </summary>
    public class BaseSpsDatePicker : RadDatePicker, IPostBackDataHandler
    {
        public enum PickerMode
        {
            Date,
            DateTime,
            Time
        }

        /// <summary>
        /// Not kept in view state; CreateDatePicker sets it again on each request.
        /// </summary>
        public PickerMode Mode { get; private set; }

        /// <summary>Type, class and attribute of the data object value the picker is bound to.</summary>
        public string SpsType
        {
            get { return ViewState["SpsType"] as string ?? string.Empty; }
            set { ViewState["SpsType"] = value; }
        }

        public string SpsClass
        {
            get { return ViewState["SpsClass"] as string ?? string.Empty; }
            set { ViewState["SpsClass"] = value; }
        }

        public string SpsAttribute
        {
            get { return ViewState["SpsAttribute"] as string ?? string.Empty; }
            set { ViewState["SpsAttribute"] = value; }
        }

        public bool ReadOnly
        {
            // Only a stored true counts; an unset value reads as false.
            get { return ViewState["ReadOnly"] is bool && (bool)ViewState["ReadOnly"]; }
            set { ViewState["ReadOnly"] = value; }
        }

        /// <summary>Name of the client variable that holds the picker's value.</summary>
        protected string DatePickerClientVariable => "spsDatePicker_" + ClientID;

        protected override void OnInit(EventArgs e)
        {
            // Runs before base.OnInit so that Mode is set before the base control initializes.
            CreateDatePicker();
            base.OnInit(e);
        }

        protected virtual RadDatePicker CreateDatePicker()
        {
            return InitializeDatePicker();
        }

        /// <summary>
        /// Each Initialize method only sets Mode and returns the picker itself; no separate control
        /// is built.
        /// </summary>
        protected RadDatePicker InitializeDatePicker()
        {
            Mode = PickerMode.Date;
            return this;
        }

        protected RadDatePicker InitializeDateTimePicker()
        {
            Mode = PickerMode.DateTime;
            return this;
        }

        protected RadDatePicker InitializeTimePicker()
        {
            Mode = PickerMode.Time;
            return this;
        }

        protected virtual string FormatValueToPrint(DateTime dateTime)
        {
            return FormatDateToPrint(dateTime);
        }

        /// <summary>
        /// "d" is the current culture's short date, "g" is the short date with the short time, and
        /// "t" is the short time.
        /// </summary>
        protected string FormatDateToPrint(DateTime dateTime)
        {
            return dateTime.ToString("d", CultureInfo.CurrentCulture);
        }

        protected string FormatDateTimeToPrint(DateTime dateTime)
        {
            return dateTime.ToString("g", CultureInfo.CurrentCulture);
        }

        protected string FormatTimeToPrint(DateTime dateTime)
        {
            return dateTime.ToString("t", CultureInfo.CurrentCulture);
        }

        /// <summary>Called after a post back changed the selected date.</summary>
        protected virtual void OnValueChanged(DateTime? newDate)
        {
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // A read-only picker reports no change, so its value stays as loaded and
            // OnValueChanged is not raised. Otherwise the inherited LoadPostData decides, and a
            // true result makes the page call RaisePostDataChangedEvent.
            return !ReadOnly && LoadPostData(postDataKey, postCollection);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            OnValueChanged(SelectedDate);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (ReadOnly)
            {
                // With no value nothing is printed; the text is encoded and no picker markup or
                // script is written.
                writer.Write(SelectedDate.HasValue ? HttpUtility.HtmlEncode(FormatValueToPrint(SelectedDate.Value)) : string.Empty);
                return;
            }
            base.Render(writer);
        }
    }
}
