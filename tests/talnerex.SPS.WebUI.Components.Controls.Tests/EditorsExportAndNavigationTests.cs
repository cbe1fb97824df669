/*
 * Covers editors, export and navigation controls. Tests build controls and pages directly, set
 * private page state by reflection where a request pipeline is missing, and then check rendered
 * text, child controls, event results or serialized data. Among them are tree link text,
 * localization postbacks, empty currency and date values, the query values passed on by the data
 * request helper, CSV export of multi-line cells, record serialization and breadcrumb links with
 * apostrophes.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.DateChooser;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Grids.ExportData;
using talnerex.SPS.WebUI.Components.Controls.Localization;
using talnerex.SPS.WebUI.Components.Controls.Quickstart;
using Valnonex.Web.UI.Controls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class EditorsExportAndNavigationTests
    {
        /// <summary>
        /// Depth-first search that returns the first control of type T, looking through a child's
        /// descendants before its later siblings. It returns null when there is none.
        /// </summary>
        private static T FindControl<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? FindControl<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void TreeViewTextBoxLink_StandardModeShowsTheSelectedNodesText()
        {
            Guid root = Guid.NewGuid(), leaf = Guid.NewGuid();
            var link = new TreeViewTextBoxLink { DisplayMode = TreeViewDisplayMode.Standard };
            // IDs and display texts are parallel lists, so the leaf, at index 1, pairs with
            // "Printers".
            link.SPSFragmentIDs.AddRange(new[] { root, leaf });
            link.SPSDisplaysText.AddRange(new[] { "Hardware", "Printers" });
            link.SpsFragmentID = leaf;

            TreeViewTextBoxLinkItem item = FindControl<TreeViewTextBoxLinkItem>(link);

            Assert.Equal(leaf, item.ReferencedFragmentID);
            Assert.Equal("Printers", item.Text);
        }

        /// <summary>
        /// Page that exposes its protected editor container and fakes a postback, since no request
        /// sets IsPostBack here.
        /// </summary>
        private class PostedLocalizationPage : LocalizationPage
        {
            public HtmlGenericControl Editor { get { return itemControl; } }

            public void PostBack(string controlToRender)
            {
                itemControl = new HtmlGenericControl("div");
                ControlToRender = controlToRender;
                // Sets the private isPostBack field so that IsPostBack reads true during OnLoad.
                typeof(Page).GetField("isPostBack", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, true);
                OnLoad(EventArgs.Empty);
            }
        }

        [Fact]
        public void LocalizationPage_KeepsItsEditorOnPostBack()
        {
            var page = new PostedLocalizationPage();

            page.PostBack("input");

            // After the postback the container must hold exactly one child, a text input for the
            // "input" render choice.
            Assert.IsType<HtmlInputText>(Assert.Single(page.Editor.Controls.Cast<Control>()));
        }

        [Fact]
        public void CurrencyEditor_TakesBackTheEmptyValueItReads()
        {
            // The value a fresh, empty editor reports.
            object empty = new CurrencyEditor().Value;
            var editor = new CurrencyEditor { Value = 12.5m };

            editor.Value = empty;

            // Writing the empty value back clears the earlier 12.5, and the editor then reads as
            // NaN.
            Assert.True(double.IsNaN((double)editor.Value));
        }

        /// <summary>
        /// Marker container; a date chooser inside it renders its print view.
        /// </summary>
        private class PrintPanel : Panel, IPrintContainer
        {
        }

        [Fact]
        public void DateTimeChooser_PrintsAClearedValueAsEmptyText()
        {
            var chooser = new DateTimeChooser();
            new PrintPanel().Controls.Add(chooser);
            chooser.Value = DBNull.Value;

            var text = new StringWriter();
            chooser.RenderControl(new HtmlTextWriter(text));

            // A cleared value prints as an empty div with the print view class.
            Assert.Equal("<div class=\"dateTimeChooserPrintView\"></div>", text.ToString());
        }

        [Fact]
        public void DataRequestHelper_PassesOnlyNamedQueryValuesOn()
        {
            var page = new Page();
            // The query holds an object type, a create flag, a service ID and a bare "print" entry
            // that has no name.
            var request = new HttpRequest("PropertyDialogContainer.aspx", "http://localhost/PropertyDialogContainer.aspx",
                "ObjectTypeID=" + Guid.NewGuid() + "&EnableCreateNewObject=false&ServiceID=abc&print");
            HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
            // Page.Request reads this private field, and HttpContext.Current is set as well, so
            // both point at the built request.
            typeof(Page).GetField("_request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, request);
            try
            {
                // Only ServiceID passes through; the dialog's own keys and the nameless entry are
                // dropped.
                Assert.Equal("ServiceID=abc", new DataRequestHelper(page).PropertyDialogInfo.AdditionalQueryString);
            }
            finally
            {
                // Clears the static context so later tests start without it.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void CsvExport_KeepsEachRecordOnOneLine()
        {
            // The table name becomes the row element, which gives the path //Row/Note below.
            var table = new DataTable("Row");
            table.Columns.Add("Note", typeof(string));
            // One cell breaks with "\n" and the other with "\r".
            table.Rows.Add("first line\nsecond line");
            table.Rows.Add("first line\rsecond line");
            var columns = new ColumnsCollection { new UltraGridColumn("Note", "Note", 0, null) { BaseColumnName = "Note", DataType = "System.String" } };
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Root");
                XmlTableWriter.WriteTable(writer, table, columns, TransformType.Csv);
                writer.WriteEndElement();
            }

            var doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            // Each line break comes out as a single space, which keeps each record on one CSV
            // line.
            Assert.Equal(new[] { "first line second line", "first line second line" }, doc.SelectNodes("//Row/Note").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void RecordCollection_KeepsEachValueWithItsKeyAcrossSerialization()
        {
            var records = new RecordCollection();
            records["a"] = "1";
            records["b"] = "2";
            records["c"] = "3";
            // Empties the first key in enumeration order, whichever that is, so a null value sits
            // among the others.
            object emptied = records.Keys.Cast<object>().First();
            records[emptied] = null;

            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            // Round trip through BinaryFormatter into a new collection.
            formatter.Serialize(stream, records);
            stream.Position = 0;
            var copy = (RecordCollection)formatter.Deserialize(stream);

            foreach (string key in new[] { "a", "b", "c" })
                Assert.Equal(records[key], copy[key]);
        }

        /// <summary>
        /// Minimal breadcrumb item with a parent link, a title and a URL.
        /// </summary>
        private class Crumb : IBreadcrumpsTreeItem
        {
            public IBreadcrumpsTreeItem Parent { get; set; }

            public string Title { get; set; }

            public string Url { get; set; }
        }

        [Fact]
        public void Breadcrumb_LinksToAUrlWithAnApostrophe()
        {
            var reports = new Crumb { Title = "Bob's reports", Url = "/SPS/Forms/QuickStart.aspx?title=Bob's reports" };
            // The crumb is built from the child; the link checked belongs to its parent, whose URL
            // and title contain apostrophes.
            var crumb = new Broadcrump(new Crumb { Parent = reports, Title = "Monthly" });

            var text = new StringWriter();
            crumb.RenderControl(new HtmlTextWriter(text));

            Assert.Contains("href=\"javascript:ChangeContentFrameSrc('/SPS/Forms/QuickStart.aspx?title=Bob\\u0027s reports')\">Bob&#39;s reports</a>", text.ToString());
        }
    }
}
