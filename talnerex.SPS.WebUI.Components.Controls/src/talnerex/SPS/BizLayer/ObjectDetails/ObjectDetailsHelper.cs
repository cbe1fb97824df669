using System;
using System.Globalization;

namespace talnerex.SPS.BizLayer.ObjectDetails
{
    /// <summary>
    /// Formats values for the details summary.
    /// </summary>
    public static class ObjectDetailsHelper
    {
        public enum DetailsDataType
        {
            Text,
            Currency
        }

        /// <summary>
        /// A currency value is shown with two decimals in the current culture, followed by the
        /// currency symbol or code when one is given. Null and DBNull give an empty string.
        /// </summary>
        public static string ConvertValueToString(object value, DetailsDataType type, string currencySymbol)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (type == DetailsDataType.Currency)
            {
                string amount = Convert.ToDecimal(value, CultureInfo.CurrentCulture).ToString("N2", CultureInfo.CurrentCulture);
                return string.IsNullOrEmpty(currencySymbol) ? amount : amount + " " + currencySymbol;
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
