using System;
using System.Web.UI;
using Telerik.Web.UI;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Date picker for pages (not bound to a data object); client handlers are named by
    /// OnClientDateChanged and OnClientKeyPress.
    /// </summary>
    public class BaseDatePicker : BaseSpsDatePicker
    {
        public string OnClientDateChanged
        {
            get { return ViewState["OnClientDateChanged"] as string; }
            set { ViewState["OnClientDateChanged"] = value; }
        }

        public string OnClientKeyPress
        {
            get { return ViewState["OnClientKeyPress"] as string; }
            set { ViewState["OnClientKeyPress"] = value; }
        }

        protected override void DescribeComponent(ScriptComponentDescriptor descriptor)
        {
            base.DescribeComponent(descriptor);
            if (!string.IsNullOrEmpty(OnClientDateChanged))
                descriptor.AddEvent("dateSelected", OnClientDateChanged);
            if (!string.IsNullOrEmpty(OnClientKeyPress))
                descriptor.AddEvent("keyPress", OnClientKeyPress);
        }
    }

    /// <summary>Time picker: shows and prints only the time of day.</summary>
    public class BaseTimePicker : BaseDatePicker
    {
        protected override RadDatePicker CreateDatePicker()
        {
            return InitializeTimePicker();
        }

        protected override string FormatValueToPrint(DateTime dateTime)
        {
            return FormatTimeToPrint(dateTime);
        }
    }
}
