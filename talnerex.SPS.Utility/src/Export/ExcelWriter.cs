namespace talnerex.SPS.Utility.Export
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using talnerex.SPS.Instrumentation;
    using OfficeOpenXml;
    using OfficeOpenXml.Style;

    using log4net;

    using Valnonex.Resources;

    /// <summary>
    /// A class for exporting data to excel.
    /// </summary>
    public static class ExcelWriter
    {
        /// <summary>
        /// Logging.
        /// </summary>
        private static readonly ILog Log = LoggerManager.GetLogger();

        /// <summary>
        /// Maximum length of a string written into a single cell.
        /// </summary>
        private const int MaxCellLength = 32767;

        /// <summary>
        /// Width of datetime cell.
        /// </summary>
        private const double DateTimeCellWidth = 25.0;

        /// <summary>
        /// Width of currency cell.
        /// </summary>
        private const double CurrencyCellWidth = 20.0;

        /// <summary>
        /// The content type to be used for excel responses.
        /// </summary>
        public const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        /// <summary>
        /// The transform to excel.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="columns">
        /// The columns.
        /// </param>
        /// <returns>
        /// The <see cref="MemoryStream"/> with data.
        /// </returns>
        public static MemoryStream Transform(DataTable data, ColumnExport[] columns)
        {
            try
            {
                MemoryStream result = new MemoryStream();
                ExcelPackage excelPackage = new ExcelPackage(result);
                ExcelWorksheet workSheet = excelPackage.Workbook.Worksheets.Add("valnonex export data");

                // With no columns no header row is written, but WriteTable is still called when
                // rows exist and iterates the same array, so callers must pass columns whenever
                // data has rows.
                if (columns != null && columns.Length > 0)
                {
                    // Columns are sorted by Position so header cells and data cells are numbered
                    // in the same order; WriteTable relies on receiving this same sorted array.
                    columns = columns.OrderBy(c => c.Position).ToArray();
                    WriteColumns(excelPackage, workSheet, data, columns);
                }

                if (data != null && data.Rows.Count > 0)
                {
                    WriteTable(excelPackage, workSheet, data, columns);
                }

                if (data != null)
                {
                    // The table is disposed here, so callers must not use it after Transform
                    // returns.
                    data.Dispose();
                }

                // Save writes the package into the memory stream and leaves the position at its
                // end; rewinding lets the caller read from the start.
                excelPackage.Save();
                result.Position = 0;

                return result;
            }
            catch (Exception exc)
            {
                // The exception is logged and rethrown unchanged, so callers still see the
                // original failure and stack.
                Log.Error(@"Cannot export data to excel!", exc);
                throw;
            }
        }

        /// <summary>
        /// Prepares the page response with excel.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="contentType">
        /// Type of the content.
        /// </param>
        /// <param name="dispositionFileName">
        /// Name of the disposition file.
        /// </param>
        public static void PreparePageResponce(System.Web.HttpResponse response, Stream stream, string contentType, string dispositionFileName)
        {
            long bytes = stream.Length;

            // For xls extension > xlsx
            if (dispositionFileName.TrimEnd().EndsWith(@".xls"))
            {
                // Replace swaps every ".xls" in the name, so "a.xls.b.xls" becomes
                // "a.xlsx.b.xlsx"; the check only ensures the name ends with it.
                dispositionFileName = dispositionFileName.Replace(@".xls", @".xlsx");
            }

            // The header is added before Clear, which in ASP.NET clears buffered content but not
            // headers, so the disposition survives the Clear below.
            response.AddHeader("content-disposition", string.Format("attachment;filename={0};size={1}", dispositionFileName, bytes));
            if (string.IsNullOrWhiteSpace(contentType))
            {
                contentType = ExcelWriter.ContentType;
            }

            response.ContentType = contentType;
            // Clear drops any page output already buffered so the file bytes are the only body
            // content.
            response.Clear();

            const int ChunkSize = 100000;
            byte[] buffer = new byte[ChunkSize];
            stream.Position = 0;
            int readed = 0;

            while ((readed = stream.Read(buffer, 0, ChunkSize)) > 0)
            {
                // A short read copies only the bytes read; writing the whole buffer would append
                // stale bytes from the previous chunk. With 250000 bytes the writes are 100000,
                // 100000, then a 50000-byte copy.
                if (readed < ChunkSize)
                {
                    byte[] frame = new byte[readed];
                    Array.Copy(buffer, frame, readed);
                    response.BinaryWrite(frame);
                }
                else
                {
                    response.BinaryWrite(buffer);
                }
            }

            // End stops further page processing so nothing is appended after the file.
            response.End();
        }

        /// <summary>
        /// Writes the columns.
        /// </summary>
        /// <param name="excelPackage">
        /// The excel package.
        /// </param>
        /// <param name="workSheet">
        /// The work sheet.
        /// </param>
        /// <param name="table">
        /// The table.
        /// </param>
        /// <param name="columns">
        /// The columns.
        /// </param>
        private static void WriteColumns(ExcelPackage excelPackage, ExcelWorksheet workSheet, DataTable table, System.Collections.Generic.IEnumerable<ColumnExport> columns)
        {
            DataColumnCollection tableColumns = table.Columns;
            int cell = 0;

            OfficeOpenXml.Style.XmlAccess.ExcelNamedStyleXml headerStyle = CreateCellStyle(excelPackage, @"HeaderRow");
            headerStyle.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            headerStyle.Style.Fill.PatternType = ExcelFillStyle.Solid;
            headerStyle.Style.Fill.BackgroundColor.SetColor(Color.Gray);
            headerStyle.Style.Font.Bold = true;

            foreach (ColumnExport column in columns)
            {
                if (IsNotExportColumn(tableColumns, column))
                {
                    continue;
                }

                // Cell numbers start at 1 and advance only for exported columns, so skipped
                // columns leave no gap; WriteTable must apply the same skip rule to stay aligned.
                cell++;

                ExcelRange renderCell = workSheet.Cells[1, cell];
                renderCell.Value = WebUtility.HtmlDecode(column.Title);
                renderCell.StyleName = @"HeaderRow";

                // A sibling column named "<Name>__CC" holding a currency code makes this column a
                // currency column whatever its declared type.
                string currencyCode = column.Name + "__CC";
                string dataType = tableColumns.Contains(currencyCode) ? "System.Currency" : column.DataType;

                switch (dataType)
                {
                    case "System.DateTime":
                        workSheet.Column(cell).Width = DateTimeCellWidth;
                        break;
                    case "System.Currency":
                        workSheet.Column(cell).Width = CurrencyCellWidth;
                        break;
                    default:
                        // Only this header cell is measured, so the width fits the title, not the
                        // data below it.
                        renderCell.AutoFitColumns();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the data table.
        /// </summary>
        /// <param name="excelPackage">
        /// The excel package.
        /// </param>
        /// <param name="workSheet">
        /// The work sheet.
        /// </param>
        /// <param name="table">
        /// The table.
        /// </param>
        /// <param name="columns">
        /// The columns.
        /// </param>
        private static void WriteTable(ExcelPackage excelPackage, ExcelWorksheet workSheet, DataTable table, ColumnExport[] columns)
        {
            DateTime dateTime;
            DataColumnCollection tableColumns = table.Columns;

            // The culture pattern uses .NET's "tt" for AM/PM; Excel number formats need "AM/PM"
            // instead.
            string defDateFormat = ExportHelper.GetDataFormatByInfrFomat(@"G").Replace(" tt", " AM/PM");

            // Both plain styles are created once per export; CreateNamedStyle is not guarded, so
            // calling this method twice on one package would create duplicate names.
            CreateCellStyle(excelPackage, @"StandardRow");
            CreateCellStyle(excelPackage, @"AlternativeRow", true);

            // Row 1 holds the headers, so data starts at row 2.
            int rowNum = 1;
            foreach (DataRow row in table.Rows)
            {
                rowNum++;
                int cell = 0;
                foreach (ColumnExport column in columns)
                {
                    if (IsNotExportColumn(tableColumns, column))
                    {
                        continue;
                    }

                    cell++;

                    string currencyCode = column.Name + "__CC";
                    string dataType = tableColumns.Contains(currencyCode) ? "System.Currency" : column.DataType;
                    // DBNull becomes null so such cells get only a style and no value.
                    object value = row[column.Name] == DBNull.Value ? null : row[column.Name];

                    string format = string.Empty;
                    switch (dataType)
                    {
                        case "System.String":
                            string strValue = row[column.Name] as string;
                            // Strings longer than 32767 characters are cut to that length; only
                            // the first 5 characters go to the log.
                            if (!string.IsNullOrEmpty(strValue) && strValue.Length > MaxCellLength)
                            {
                                Log.InfoFormat(GRM.GetString(typeof(ExcelWriter), @"MaxLengthOverflow"), MaxCellLength, strValue.Substring(0, 5));
                                value = strValue.Substring(0, MaxCellLength);
                            }
                            break;

                        case "System.DateTime":
                            try
                            {
                                if (value is DateTime)
                                {
                                    dateTime = (DateTime)value;
                                    format = string.IsNullOrWhiteSpace(column.Format) ? defDateFormat : ExportHelper.GetDataFormatByInfrFomat(column.Format.Replace(@"_UTC_", string.Empty)).Replace(" tt", " AM/PM");
                                    // A format ending in "_UTC_" keeps the stored value as is; any
                                    // other format converts it from UTC to local time. The marker
                                    // is stripped before the format lookup.
                                    value = !string.IsNullOrWhiteSpace(column.Format) && column.Format.EndsWith("_UTC_") ? dateTime : ConvertHelper.UTCtoLocalTime(dateTime);
                                }
                            }
                            catch
                            {
                                // Column contains bad DateTime value, keep the value as it is
                            }
                            break;

                        case "System.Currency":
                            format = ExportHelper.GetCurrencyFormat(row, column.Format, currencyCode);
                            break;
                    }

                    ExcelRange renderCell = workSheet.Cells[rowNum, cell];

                    // Even row numbers are shaded: row 2, the first data row, is alternative, row
                    // 3 standard.
                    bool isAlternativeRow = !(rowNum % 2 == 1);

                    if (value == null)
                    {
                        renderCell.StyleName = GetStyleName(isAlternativeRow);
                    }
                    else
                    {
                        renderCell.Value = value;

                        string cellSettings = string.Empty;
                        if (!string.IsNullOrWhiteSpace(format))
                        {
                            // A style is made per shading and format pair, because a named style
                            // carries both the fill and the number format.
                            cellSettings = GetCellStyle(excelPackage, isAlternativeRow, format);
                        }

                        renderCell.StyleName = string.IsNullOrWhiteSpace(cellSettings) ? GetStyleName(isAlternativeRow) : cellSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the cell style.
        /// </summary>
        /// <param name="isAlternative">
        /// The isAlternative.
        /// </param>
        /// <returns>
        /// The cell style name.
        /// </returns>
        private static string GetStyleName(bool isAlternative)
        {
            return isAlternative ? "AlternativeRow" : "StandardRow";
        }

        /// <summary>
        /// Getting cell style.
        /// </summary>
        /// <param name="excelPackage">
        /// The excel package.
        /// </param>
        /// <param name="isAlternative">
        /// The isAlternative.
        /// </param>
        /// <param name="format">
        /// The format.
        /// </param>
        /// <returns>
        /// The cell name.
        /// </returns>
        private static string GetCellStyle(ExcelPackage excelPackage, bool isAlternative, string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return string.Empty;
            }

            // Example: "StandardRowFormat" followed by the format text; the format is part of the
            // name, so each distinct format and shading gets its own style.
            string styleName = GetStyleName(isAlternative) + "Format" + format;

            //// Add style to package only if it doesn't exist yet

            if (excelPackage.Workbook.Styles.NamedStyles.All(st => st.Name != styleName))
            {
                CreateCellStyle(excelPackage, styleName, isAlternative, format);
            }

            return styleName;
        }

        /// <summary>
        /// Creates the cell.
        /// </summary>
        /// <param name="excelPackage">
        /// The excel package.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="isAlternative">
        /// The is alternative.
        /// </param>
        /// <param name="format">
        /// The format.
        /// </param>
        /// <returns>
        /// The cell style name.
        /// </returns>
        private static OfficeOpenXml.Style.XmlAccess.ExcelNamedStyleXml CreateCellStyle(ExcelPackage excelPackage, string name, bool isAlternative = false, string format = null)
        {
            OfficeOpenXml.Style.XmlAccess.ExcelNamedStyleXml cellStyle = excelPackage.Workbook.Styles.CreateNamedStyle(name);
            cellStyle.Style.Border.Top.Style = ExcelBorderStyle.Thin;
            cellStyle.Style.Border.Left.Style = ExcelBorderStyle.Thin;
            cellStyle.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            cellStyle.Style.Border.Right.Style = ExcelBorderStyle.Thin;
            cellStyle.Style.Font.Size = 10f;
            // Every style here shares thin borders on all sides and 10-point text; only fill and
            // number format differ.
            cellStyle.Style.Font.Name = "Swiss";

            if (isAlternative)
            {
                cellStyle.Style.Fill.PatternType = ExcelFillStyle.Solid;
                cellStyle.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
            }

            if (!string.IsNullOrWhiteSpace(format))
            {
                cellStyle.Style.Numberformat.Format = format;
            }

            return cellStyle;
        }

        /// <summary>
        /// Determines whether [is not export column] [the specified columns].
        /// </summary>
        /// <param name="columns">
        /// The columns.
        /// </param>
        /// <param name="column">
        /// The column.
        /// </param>
        /// <returns>
        ///   <c>true</c> if [is not export column] [the specified columns]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNotExportColumn(DataColumnCollection columns, ColumnExport column)
        {
            // A column is skipped when it has no name, is hidden, or is missing from the table.
            return string.IsNullOrEmpty(column.Name) || column.Hidden || columns.Contains(column.Name) == false;
        }
    }
}
