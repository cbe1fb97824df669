using System;

namespace talnerex.SPS.WebUI.Components.Controls.DateChooser
{
    /// <summary>
    /// Thrown when a text cannot be read as a date; it carries the text that failed.
    /// </summary>
    public class DateFormatException : FormatException
    {
        private readonly string _value;

        public DateFormatException(string value)
            : base(string.Format("'{0}' is not a valid date.", value))
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
