using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Utility
{
    /// <summary>
    /// Writes a grid table as a spreadsheet in HTML table form (an .xls that spreadsheet programs open):
    /// header row of the column captions, one row per record, footer. A column is exported as the
    /// XML export does: it has a base name, is visible and exists in the table.
    /// </summary>
    public static class ExcelMaker
    {
        public static string GetHeader(DataTable table, ColumnsCollection columns)
        {
            StringBuilder header = new StringBuilder();
            header.Append("<html xmlns:x=\"urn:schemas-microsoft-com:office:excel\"><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body><table border=\"1\"><tr>");
            foreach (UltraGridColumn col in ExportedColumns(table, columns))
            {
                header.Append("<th>").Append(HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(col.HeaderText))).Append("</th>");
            }
            return header.Append("</tr>").ToString();
        }

        public static void GetBody(HttpResponse response, DataTable table, ColumnsCollection columns)
        {
            List<UltraGridColumn> exported = ExportedColumns(table, columns);
            foreach (DataRow row in table.Rows)
            {
                StringBuilder line = new StringBuilder("<tr>");
                foreach (UltraGridColumn col in exported)
                {
                    object value = row[col.BaseColumnName];
                    line.Append("<td>").Append(HttpUtility.HtmlEncode(Convert.ToString(value, CultureInfo.CurrentCulture))).Append("</td>");
                }
                response.Write(line.Append("</tr>").ToString());
            }
        }

        public static string GetFooter()
        {
            return "</table></body></html>";
        }

        private static List<UltraGridColumn> ExportedColumns(DataTable table, ColumnsCollection columns)
        {
            List<UltraGridColumn> exported = new List<UltraGridColumn>();
            foreach (UltraGridColumn col in columns)
            {
                if (!string.IsNullOrEmpty(col.BaseColumnName) && !col.Hidden && table.Columns.Contains(col.BaseColumnName))
                    exported.Add(col);
            }
            return exported;
        }
    }
}
