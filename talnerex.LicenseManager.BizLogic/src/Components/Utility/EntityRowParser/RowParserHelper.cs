/*
 * Converts raw cell values into property values for the row parsers. bool, string, Guid, DateTime
 * and int go through ConvertHelper with a fallback value. Enums are parsed when the value is
 * defined. Every other type is rejected.
 */
using Valnonex.Common;
using System;
using System.Collections.Generic;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser
{
    internal static class RowParserHelper
    {
        /// <summary>
        /// Lookup is by exact type, so types such as int?, long or decimal are not found here and,
        /// not being enums, end in the ArgumentException.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, object>> SimpleTypeConverters =
            new Dictionary<Type, Func<object, object>>
        {
            {typeof(bool), x => ConvertHelper.ParseBool(x, false)},
            {typeof(string), x => ConvertHelper.ParseString(x, string.Empty)},
            {typeof(Guid), x => ConvertHelper.ParseGuid(x, Guid.Empty)},
            {typeof (DateTime), x => ConvertHelper.ParseDateTime(x, System.DateTime.MinValue)},
            {typeof(int), x=> ConvertHelper.ParseInt(x, 0)}
        };


        internal static object GetColumnParsedValue(Type propType, object rowValue)
        {
            Func<object, object> converter;
            if (SimpleTypeConverters.TryGetValue(propType, out converter))
            {
                return converter(rowValue);
            }
            if (propType.IsEnum)
            {
                // Enum.IsDefined is case-sensitive for names, so a name that differs only in case
                // goes to the default branch even though Enum.Parse ignores case.
                if (rowValue != DBNull.Value && Enum.IsDefined(propType, rowValue))
                {
                    return Enum.Parse(propType, rowValue.ToString(), true);
                }
                // Creating an instance of an enum type yields its zero value, for example for
                // DBNull or an undefined value.
                return Activator.CreateInstance(propType);
            }
            throw new ArgumentException(propType.Name + " is not supported for conversion from row");
        }
    }
}
