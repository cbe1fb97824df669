/*
 * Looks up display labels for schema class attributes and per-object custom strings, with optional
 * HTML encoding of the result. Each two-argument overload forwards to its three-argument form with
 * htmlEncode set to false. Attribute labels come from the reader attribute returned by
 * SPSDataEngineSchemaReader, class labels come straight from that reader, and custom strings come
 * from DBResManager keyed by a GUID parsed from the object id.
 */
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Utility
{
    public static class ControlLabelHelper
    {
        public static string GetCultureInfo(string className, string attributeName)
        {
            return GetCultureInfo(className, attributeName, false);
        }

        public static string GetCultureInfo(string className, string attributeName, bool htmlEncode)
        {
            SPSReaderAttribute readerAttribute = SPSDataEngineSchemaReader.ClassGetReaderAttribute(className,
                attributeName);

            // When no reader attribute exists for the class and attribute pair, an empty string is
            // returned and no encoding is attempted.
            if (readerAttribute == null)
            {
                return string.Empty;
            }

            string label = readerAttribute.CultureInfo();

            if (htmlEncode)
            {
                label = HtmlEncoder.HtmlEncode(label);
            }

            return label;
        }

        public static string GetClassCultureInfo(string className)
        {
            return SPSDataEngineSchemaReader.ClassGetCultureInfo(className);
        }

        public static string GetCustomString(string objectId, string resKey)
        {
            return GetCustomString(objectId, resKey, false);
        }

        public static string GetCustomString(string objectId, string resKey, bool htmlEncode)
        {
            // The object id is parsed to a GUID before lookup, with Guid.Empty passed to the
            // parser as its second argument.
            string text = DBResManager.GetCustomString(ConvertHelper.ParseGuid(objectId, Guid.Empty), resKey);

            if (htmlEncode)
            {
                text = HtmlEncoder.HtmlEncode(text);
            }

            return text;
        }
    }
}
