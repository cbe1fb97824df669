/*
 * Thin wrappers over the System.Web HttpUtility encoders, plus string extension methods that call
 * HtmlEncoder, so static calls and extension calls give identical output.
 */
using System.Web;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Encodes text for HTML, HTML attributes, JavaScript string literals and URLs.
    /// </summary>
    public static class HtmlEncoder
    {
        public static string HtmlEncode(string value) => HttpUtility.HtmlEncode(value);

        public static string HtmlAttributeEncode(string value) => HttpUtility.HtmlAttributeEncode(value);

        /// <summary>
        /// With addDoubleQuotes true the result is wrapped in double quotes: a"b becomes "a\"b".
        /// </summary>
        public static string JavaScriptStringEncode(string value, bool addDoubleQuotes) => HttpUtility.JavaScriptStringEncode(value, addDoubleQuotes);

        public static string UrlEncode(string value) => HttpUtility.UrlEncode(value);
    }

    public static class StringHtmlEncodeExtender
    {
        public static string HtmlEncode(this string value) => HtmlEncoder.HtmlEncode(value);

        /// <summary>
        /// The one-argument form leaves the quotes off, so the caller writes the surrounding quote
        /// characters itself.
        /// </summary>
        public static string JavaScriptStringEncode(this string value) => HtmlEncoder.JavaScriptStringEncode(value, false);

        public static string JavaScriptStringEncode(this string value, bool addDoubleQuotes) => HtmlEncoder.JavaScriptStringEncode(value, addDoubleQuotes);
    }
}
