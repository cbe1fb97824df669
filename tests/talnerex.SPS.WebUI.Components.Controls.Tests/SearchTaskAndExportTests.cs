/*
 * Covers a search page's task run and two grid exports. RunTask reads a posted JSON request. For a
 * task that needs confirmation, it first returns a confirm script that reposts the request with
 * Confirmed set. On the confirmed post it returns a window.open script whose URL carries the id of
 * the page's DataContext, and TaskManager then holds that context. The XML writer gives currency
 * cells one format style per currency, and the HTML writer leaves hidden columns out.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.WebUI.Components.Controls.Grids.ExportData;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Util;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Utility;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class SearchTaskAndExportTests
    {
        /// <summary>
        /// Its DataContext is created once per instance, so the same object can be compared after
        /// the task runs.
        /// </summary>
        private class SearchData : ITaskDataProvider
        {
            public DataContext DataContext { get; } = new DataContext();

            public TaskExecutionContext ExecutionContext => default(TaskExecutionContext);
        }

        [Fact]
        public void SearchTask_AsksFirstThenOpensTheTaskWithTheHeldContext()
        {
            var task = new TaskInfo { ID = Guid.NewGuid(), Url = "/SPS/Tasks/Export.aspx", ConfirmationRequired = true, ConfirmationText = "Export?" };
            // Registered so TaskManager resolves the ActionId from the posted JSON without asking
            // the data layer.
            TaskManager.Instance.RegisterTask(task);
            var page = new SearchData();
            string posted = "{\"Info\":{\"ActionId\":\"" + task.ID + "\"},\"ControlId\":\"grid\"}";

            string ask = SearchTaskExecutionManager.RunTask(posted, page, "RunTaskInfo");
            Assert.StartsWith("if (confirm('Export?'))", ask);
            // The confirm script embeds the request again, escaped inside a string, with Confirmed
            // set to true.
            Assert.Contains("\\\"Confirmed\\\":true", ask);

            // The second call sends Confirmed:true, as the confirm script would, so the task opens
            // at once.
            string open = SearchTaskExecutionManager.RunTask(posted.Replace("\"grid\"}", "\"grid\",\"Confirmed\":true}"), page, "RunTaskInfo");
            Assert.Equal("window.open('/SPS/Tasks/Export.aspx?DataContextID=" + page.DataContext.ID + "');", open);
            // The context TaskManager holds is the page's own DataContext object.
            Assert.Same(page.DataContext, TaskManager.Instance.GetContext(page.DataContext.ID));
        }

        [Fact]
        public void XmlExport_CurrencyCellsGetOneStylePerCurrency()
        {
            var table = new DataTable("Row");
            table.Columns.Add("Amount", typeof(string));
            // The __CC column carries each row's currency code and is not listed among the grid
            // columns.
            table.Columns.Add("Amount__CC", typeof(string));
            table.Rows.Add("10", "EUR");
            table.Rows.Add("20", "USD");
            table.Rows.Add("30", "EUR");
            var columns = new ColumnsCollection { new UltraGridColumn("Amount", "Amount", 0, null) { BaseColumnName = "Amount", DataType = "System.String" } };
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Root");
                XmlTableWriter.WriteTable(writer, table, columns);
                writer.WriteEndElement();
            }

            var doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            // Both EUR rows use style 28 and the USD row uses style 30, so styles are per
            // currency, not per row.
            Assert.Equal(new[] { "28", "30", "28" }, Array.ConvertAll(new[] { 0, 1, 2 }, i => ((XmlElement)doc.SelectNodes("//Row/Amount")[i]).GetAttribute("Format")));
            // The USD style's number format carries the currency code.
            Assert.Equal("###,##0.00 [$USD]", doc.SelectSingleNode("//Styles/Style[@id='30']").InnerText);
        }
    
        [Fact]
        public void ExcelExport_WritesVisibleColumnsAsHtmlTable()
        {
            var table = new DataTable("Row");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Secret", typeof(string));
            table.Rows.Add("a<b", "x");
            var columns = new ColumnsCollection
            {
                new UltraGridColumn("Name", "Name", 0, null) { BaseColumnName = "Name", HeaderText = "Title" },
                new UltraGridColumn("Secret", "Secret", 0, null) { BaseColumnName = "Secret", Hidden = true }
            };
            var output = new StringWriter();

            // The writer streams into an HttpResponse over the StringWriter, so the output can be
            // read back.
            new DataTableWriter().Transform(new System.Web.HttpResponse(output), table, columns, null);

            // The header uses HeaderText, the hidden Secret column is left out, and cell text is
            // HTML-encoded (a<b becomes a&lt;b).
            Assert.Contains("<tr><th>Title</th></tr><tr><td>a&lt;b</td></tr></table>", output.ToString());
        }
    
        private class MandatoryBox : IMandatoryControl
        {
            public bool IsMandatory { get; set; }
        }

        [Fact]
        public void AttributeMarker_MandatoryControlIsRequiredWithoutSchema()
        {
            // Set, IsMandatory yields the required image. Unset, with no class name, the marker is
            // an empty string.
            Assert.Equal(AttrBizStateHelper.GetRequiredImg(), AttrBizStateHelper.GetAttributeAsterix("SPSUserClassBase", "Name", new MandatoryBox { IsMandatory = true }));
            Assert.Equal(string.Empty, AttrBizStateHelper.GetAttributeAsterix(null, "Name", new MandatoryBox()));
        }
    }
}
