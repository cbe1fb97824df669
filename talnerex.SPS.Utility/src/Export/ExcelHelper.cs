namespace talnerex.SPS.Utility.Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using OfficeOpenXml;
    using OfficeOpenXml.Style;
    using System.Drawing;

    /// <summary>
    /// Allows an export a list and a table
    /// </summary>
    public class ExcelHelper : IExcelHelper
    {
        /// <summary>
        /// Generates the excel.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        /// <param name="translations">The translations.</param>
        /// <param name="hiddenFieldsIndices">The hidden fields indices.</param>
        /// <returns>MemoryStream</returns>
        public MemoryStream GenerateExcel(IList<string> columnNames, List<List<string>> translations, int[] hiddenFieldsIndices = null)
        {
            return TableToExcelRaw(columnNames, translations, hiddenFieldsIndices);
        }

        /// <summary>
        /// Converts the excel stream to lists.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>list with column names and list of string list, which presents lists of rows</returns>
        public Tuple<IList<string>, List<List<string>>> ToLists(Stream stream)
        {
            List<string> columnNames = new List<string>();
            List<int> columnIndices = new List<int>();
            List<List<string>> result = new List<List<string>>();

            try
            {
                using (ExcelPackage package = new ExcelPackage(stream))
                {
                    ExcelWorksheet workSheet = package.Workbook.Worksheets.FirstOrDefault();
                    
                    if (workSheet == null)
                    {
                        // Thrown only to reach the catch below, which turns it into a null result.
                        throw new ArgumentNullException();
                    }

                    // Dimension covers only the used cell range, so the header row is the first
                    // used row, not necessarily row 1.
                    ExcelCellAddress start = workSheet.Dimension.Start;
                    ExcelCellAddress end = workSheet.Dimension.End;
                    int startCol = start.Column, startRow = start.Row, endCol = end.Column, endRow = end.Row;

                    for (int columnIndex = startCol; columnIndex <= endCol; columnIndex++)
                    {
                        // Null header cells become empty strings and are then skipped; blank
                        // headers are dropped from the column list.
                        var columnName = (workSheet.Cells[startRow, columnIndex].Value ?? string.Empty).ToString().Trim();
                        
                        if (!string.IsNullOrWhiteSpace(columnName))
                        {
                            columnNames.Add(columnName);
                            columnIndices.Add(columnIndex);
                        }
                    }

                    // Data rows start right after the header row.
                    for (var rowIndex = startRow + 1; rowIndex <= endRow; rowIndex++)
                    {
                        List<string> row = new List<string>();
                        columnIndices.ForEach(colIndex =>
                        {
                            // Reads each value from the worksheet column in which its header was
                            // found, so values stay aligned with their names.
                            object item = workSheet.Cells[rowIndex, colIndex].Value;

                            string value = item == null ? string.Empty : item.ToString().Trim();
                            row.Add(value);
                        });

                        result.Add(row);
                    }

                    return new Tuple<IList<string>, List<List<string>>>(columnNames, result);
                }
            }
            catch (Exception)
            {
                // Any failure (bad stream, empty sheet, missing sheet) yields null rather than an
                // exception, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        /// Tables to excel raw.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        /// <param name="translations">The translations.</param>
        /// <param name="hiddenFieldsIndices">The hidden fields indices.</param>
        /// <returns>Memory stream /></returns>
        private MemoryStream TableToExcelRaw(IList<string> columnNames, List<List<string>> translations, int[] hiddenFieldsIndices = null)
        {
            // Left open and returned to the caller, who owns disposing it; the package writes into
            // it on Save.
            MemoryStream stream = new MemoryStream();
            using (ExcelPackage package = new ExcelPackage(stream))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add("Sheet1");
                int columnsCount = 0;

                foreach (string columnName in columnNames)
                {
                    // Header goes in row 1; columnsCount ends as the number of headers and bounds
                    // every data row.
                    worksheet.Cells[1, ++columnsCount].Value = columnName;
                    worksheet.Cells[1, columnsCount].Style.Font.Bold = true;
                    worksheet.Cells[1, columnsCount].Style.Border.BorderAround(ExcelBorderStyle.Thin);
                    worksheet.Cells[1, columnsCount].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                }

                if (translations.Any())
                {
                    // Data starts in row 2 because the header occupies row 1.
                    int rowIndex = 1;

                    for (int index = 0; index < translations.Count; index++)
                    {
                        for (int columnIndex = 1; columnIndex <= columnsCount; columnIndex++)
                        {
                            ExcelRange cell = worksheet.Cells[rowIndex + 1, columnIndex];
                            cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            // Each row must have at least as many entries as there are column
                            // names, otherwise the index throws.
                            cell.Value = translations[index][columnIndex - 1];
                            decimal converter;
                            // Numeric-looking text is only right-aligned; the cell value stays a
                            // string.
                            if (decimal.TryParse(translations[index][columnIndex - 1], out converter))
                            {
                                cell.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                            }
                            cell.Style.Border.BorderAround(ExcelBorderStyle.Thin);
                            // Alternating bands: even data indices get grey, odd get white, so the
                            // first data row is grey.
                            if (index % 2 == 0)
                                cell.Style.Fill.BackgroundColor.SetColor(ColorTranslator.FromHtml("#e0e0e0"));
                            else
                                cell.Style.Fill.BackgroundColor.SetColor(ColorTranslator.FromHtml("#ffffff"));
                        }

                        rowIndex++;
                    }
                }

                // Indices are worksheet column numbers, which start at 1, so index 1 hides the
                // first column.
                if (hiddenFieldsIndices != null && hiddenFieldsIndices.Any())
                {
                    foreach (int fieldIndex in hiddenFieldsIndices)
                    {
                        // go via each index and set it to hidden
                        ExcelColumn column = worksheet.Column(fieldIndex);

                        if (column != null)
                            column.Hidden = true;
                    }
                }

                package.Save();
            }

            // After Save the stream position may be at its end; the caller should rewind before
            // reading.
            return stream;
        }
    }

    /// <summary>
    /// class to store the column settings
    /// </summary>
    public class ColumnExport
    {
        /// <summary>
        /// Get or set Name column
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or Set Column title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Get or set column width
        /// </summary>
        public string Width { get; set; }

        /// <summary>
        /// Get or set the DataItem type
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ColumnExport"/> is hidden.
        /// </summary>
        /// <value><c>true</c> if hidden; otherwise, <c>false</c> .</value>
        public bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnExport"/> class.
        /// </summary>
        public ColumnExport()
        {
        }
    }
}
