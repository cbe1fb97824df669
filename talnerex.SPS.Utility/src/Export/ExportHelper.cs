/*
 * Provides helpers for export. One maps a grid format code to a date/time pattern of the current
 * thread's culture. Another builds an Excel number format for currency cells, taking the currency
 * code from the row. A third asks the database whether a tab reads archived data. ExcelWriter
 * calls the first two for each cell it writes and replaces " tt" with " AM/PM" in the date
 * patterns. The results therefore depend on the culture of the calling thread at that moment.
 */
namespace talnerex.SPS.Utility.Export
{
    using System.Data;
    using System.Web;

    using HtmlAgilityPack;

    using talnerex.SPS.DataLayer;

    using System;

    /// <remarks>Class ExportHelper.</remarks>

    public static class ExportHelper
    {
        /// <summary>
        /// Convert the given infragistics format to a matching excel format
        /// </summary>
        /// <param name="infrFormat">The infragistics format.</param>
        /// <returns>The matching date/time pattern of the current culture.</returns>
        public static string GetDataFormatByInfrFomat(string infrFormat)
        {
            // Matching is case-sensitive: "d" and "D" give different patterns, while "m"/"M",
            // "r"/"R" and "y"/"Y" each share one. An unknown code, or null, falls through to
            // default, which gives the same result as "G". For example, under en-US, "G" gives
            // "M/d/yyyy h:mm:ss tt".
            switch (infrFormat)
            {
                case @"f":
                    // Composite codes join a date pattern and a time pattern with a single space.
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
                case @"d":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                case @"D":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern;
                case @"fullDate":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern;
                case @"longDate":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern;
                case @"mediumDate":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                case @"mediumTime":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
                case @"shortDate":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                case @"shortTime":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
                case @"F":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
                case @"g":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
                case @"G":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
                case @"full":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
                case @"m":
                case @"M":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthDayPattern;
                case @"medium":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
                case @"r":
                case @"R":
                    // The RFC 1123 pattern is the same for every culture. It is copied into an
                    // Excel format as is.
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.RFC1123Pattern;
                // "s" and "u" both map to the sortable pattern. Only "U" uses the universal
                // sortable pattern.
                case @"s":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.SortableDateTimePattern;
                case @"short":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + @" " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
                case @"t":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
                case @"T":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
                case @"u":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.SortableDateTimePattern;
                case @"U":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.UniversalSortableDateTimePattern;
                case @"y":
                case @"Y":
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.YearMonthPattern;
                default:
                    return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
            }
        }

        /// <summary>
        /// Sets the format of currency cell according to value of its corresponding code cell.
        /// </summary>
        /// <param name="row">
        /// Data row.
        /// </param>
        /// <param name="format">
        /// The format of currency cell defined in grid or target column.
        /// </param>
        /// <param name="currencyCode">
        /// Name of column with currency code.
        /// </param>
        /// <returns>
        /// The currency format.
        /// </returns>
        public static string GetCurrencyFormat(DataRow row, string format, string currencyCode)
        {
            // "&mask" marks where the currency symbol goes in the number format.
            string defaultFormat = "###,##0.00 &mask";

            if (!string.IsNullOrWhiteSpace(format))
            {
                defaultFormat = format;
                // A custom format without the placeholder gets it appended, so the currency code
                // always ends up after the number.
                if (!defaultFormat.Contains("&mask")) defaultFormat += " &mask";
            }

            // The placeholder becomes Excel's literal-text form "[$code]", using the value of the
            // currency-code column. For example, a column value of "EUR" with no format gives
            // "###,##0.00 [$EUR]". A DBNull code formats as empty, giving "[$]". With a null row,
            // the placeholder is simply removed, which leaves a trailing space in the default
            // format.
            return row != null ? defaultFormat.Replace("&mask", string.Format("[${0}]", row[currencyCode])) : defaultFormat.Replace("&mask", "");
        }

        /// <summary>
        /// Determines if archived data should be used for export (when the tab belongs to Archived)
        /// </summary>
        /// <param name="tabulatorId">Id of the currently selected Tabulator</param>
        /// <returns>True if Archived data is to be used, False otherwise</returns>
        public static bool CheckUseArchivedData(Guid tabulatorId)
        {
            // Loads the UseArchivedData column of the search-tab record whose ID equals the given
            // tabulator id.
            FragmentRequestBase fragmentRequest = new FragmentRequestBase("SPSContentClassSearchTab", ColumnSelectOption.AddColumnsToSelectClause, " UseArchivedData");
            // The Guid is inserted in its default hyphenated form inside quotes.
            fragmentRequest.Where = string.Format("ID = '{0}'", tabulatorId);
            fragmentRequest.SuppressRecompile = true;
            fragmentRequest.SuppressSecurityColumns = true;
            fragmentRequest.SuppressTypeIDHelperColumn = true;
            fragmentRequest.Load();

            // Only the first returned row is read. When no row matches, the method returns false.
            if (fragmentRequest.DataSet.Tables[0].Rows.Count > 0)
            {
                DataRow row = fragmentRequest.DataSet.Tables[0].Rows[0];
                // A value that cannot be read as a boolean, including DBNull, is treated as false
                // through the default passed here.
                bool useArchivedData = ConvertHelper.ParseBool(row["UseArchivedData"], false);
                return useArchivedData;
            }

            return false;
        }
    }
}
