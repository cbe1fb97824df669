/*
 * Turns a database or object value into a StructureType, mapping null, DBNull, the text "null" and
 * empty text to Unknown.
 */
using System;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Logic
{
    public static class StructureHelper
    {
        /// <summary>
        /// Parses the structure type.
        /// </summary>
        /// <param name="structValue">The struct value.</param>
        public static StructureType ParseStructureType(object structValue)
        {
            if (!(structValue != null && structValue != DBNull.Value) || structValue.ToString() == "null")
                return StructureType.Unknown;

            if (string.IsNullOrEmpty(structValue.ToString()))
                return StructureType.Unknown;

            // Any other text must match a StructureType member name or numeric value, otherwise
            // Enum.Parse throws.
            return (StructureType)Enum.Parse(typeof(StructureType), structValue.ToString());
        }
    }
}
