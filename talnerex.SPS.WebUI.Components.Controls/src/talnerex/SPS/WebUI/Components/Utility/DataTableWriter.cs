/*
 * Streams a DataTable to the HTTP response as an Excel file download. Transform sets the
 * attachment headers, turns off buffering and, when extra XML is given, discards the passed table
 * and columns for ones built by PrepareTableFromXml. ExcelMaker then writes header, body and
 * footer in that order, and the response is ended.
 */
using System.Data;
using System.IO;
using System.Web;
using System.Xml;
using Infragistics.WebUI.UltraWebGrid;
using System.Web.UI.WebControls;

namespace talnerex.SPS.WebUI.Components.Utility
{
    public class DataTableWriter
    {
        public void Transform(HttpResponse httpResponse, DataTable table, ColumnsCollection columns, XmlElement additionalXML)
        {
            httpResponse.AddHeader("content-disposition", string.Format("attachment;filename={0}", "ExportData.xls"));
            httpResponse.ContentType = "application/vnd.ms-excel";
            httpResponse.Clear();
            // With buffering off, each write is sent to the client as it happens instead of being
            // held until the response completes.
            httpResponse.Buffer = false;

            // Any non-null XML replaces both arguments, even when it holds no data or columns,
            // leaving an empty table or collection.
            if (additionalXML != null)
            {
                //create table from xml data
                PrepareTableFromXml(out table, out columns, additionalXML);
            }

            //write header
            httpResponse.Write(ExcelMaker.GetHeader(table, columns));

            //write body
            ExcelMaker.GetBody(httpResponse, table, columns);

            //write footer and complete
            httpResponse.Write(ExcelMaker.GetFooter());
            // Ending the response stops further processing of the request, so callers cannot add
            // output after this call.
            httpResponse.End();
        }

        /// <summary>
        /// Builds the table from the first DocumentElement node and the columns from the first
        /// Columns node; the XPath "//" searches the whole owner document, not just additionalXML.
        /// </summary>
        private void PrepareTableFromXml(out DataTable table, out ColumnsCollection columns, XmlElement additionalXML)
        {
            #region table creation
            //create empty table in case we won't have data
            table = new DataTable();

            //check xml element structure
            var documentElement = additionalXML.SelectSingleNode("//DocumentElement") as XmlElement;

            //refill table
            if (documentElement != null)
            {
                //read data
                var documentElementDataSet = new DataSet();
                // ReadXml infers the table schema from the element's content, and only the first
                // resulting table is used.
                documentElementDataSet.ReadXml(XmlReader.Create(new StringReader(documentElement.OuterXml)));

                //check table existance
                if (documentElementDataSet.Tables.Count > 0)
                {
                    table = documentElementDataSet.Tables[0];
                }
            }
            #endregion

            #region columns collection creation
            //create empty columns collection in case we won't have any columns
            columns = new ColumnsCollection();  

            //check xml element structure
            var columnsElement = additionalXML.SelectSingleNode("//Columns") as XmlElement;
            
            // Each child element becomes one grid column: its name is the key and base column
            // name, its inner text the header, and its width attribute is parsed as a Unit.
            if (columnsElement != null)
            {
                //create empty columns collection
                columns = new ColumnsCollection();

                //read columns
                foreach (XmlElement column in columnsElement.ChildNodes)
                {
                    var gridColumn = new UltraGridColumn(column.Name, column.Name, 0, column.Value) { HeaderText = column.InnerText, Width = Unit.Parse(column.GetAttribute("width")), BaseColumnName = column.Name  };
                    columns.Add(gridColumn);
                }
            }
            #endregion
        }
    }
}
