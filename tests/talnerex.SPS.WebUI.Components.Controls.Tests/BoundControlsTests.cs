/*
 * Exercises bound web controls without a running site. It finds the nearest currency manager,
 * counts currency change events, checks the image selector's first load, loads a tree builder by
 * its type name and selects the stored fragment, shows or hides the information bar from posted
 * data, and prints read-only pickers. Controls are rendered straight to a string writer.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.Currency;
using talnerex.SPS.WebUI.Components.Controls.Images;
using Valnonex.Web.UI.Controls;
using Valnonex.Web.UI.Controls.DateTimePicker;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class BoundControlsTests
    {
        /// <summary>
        /// A panel that is also a currency manager, so managers can be nested around an editor.
        /// </summary>
        private class CurrencyPanel : Panel, ICurrencyManager
        {
            public string CurrencyCode { get; set; }
        }

        [Fact]
        public void CurrencyEditors_ShareTheCurrencyOfTheNearestManager()
        {
            var outer = new CurrencyPanel { CurrencyCode = "USD" };
            var inner = new CurrencyPanel { CurrencyCode = "EUR" };
            var editor = new TextBox();
            outer.Controls.Add(inner);
            inner.Controls.Add(new Panel());
            // The editor sits two levels below the inner manager, with a plain panel in between.
            inner.Controls[0].Controls.Add(editor);

            // The nearest enclosing manager wins over the outer one, and a control with no manager
            // above it gives null.
            Assert.Same(inner, CurrencyManagerHelper.GetContainer(editor));
            Assert.Null(CurrencyManagerHelper.GetContainer(new TextBox()));
        }

        [Fact]
        public void CurrencyEditor_RaisesCurrencyChangedOnlyForAnotherCode()
        {
            var editor = new CurrencyEditor();
            int raised = 0;
            editor.CurrencyChanged += (s, e) => raised++;

            // The first code differs from the editor's starting code and raises the event.
            // Repeating "eur" changes nothing, and "usd" raises it again, which makes two.
            editor.ChangeCurrencyCode("eur");
            editor.ChangeCurrencyCode("eur");
            editor.ChangeCurrencyCode("usd");

            Assert.Equal(2, raised);
            Assert.Equal("usd", editor.CurrencyCode);
        }

        /// <summary>
        /// Exposes the protected OnLoad so the test can raise the load without a page lifecycle.
        /// </summary>
        private class LoadedImageSelector : ImageSelector
        {
            public void RaiseLoad() { OnLoad(EventArgs.Empty); }
        }

        [Fact]
        public void ImageSelector_FirstLoadRaisesNoValueChanged()
        {
            var selector = new LoadedImageSelector { ImagePath = "/SPS/Images/logo.png" };
            int raised = 0;
            selector.ValueChanged += (s, e) => raised++;

            selector.RaiseLoad();

            // Setting the image path before the first load must not count as a change of value.
            Assert.Equal(0, raised);
        }

        /// <summary>
        /// Builder the tree creates from its type name. Each node's tag is
        /// "&lt;ID&gt;:&lt;name&gt;", and the return value is the count of added nodes.
        /// </summary>
        public class TwoCategoriesBuilder : IDynamicStructureTreeBuilder
        {
            /// <summary>
            /// Static, so the test can store this ID as the fragment to select before the builder
            /// runs.
            /// </summary>
            public static readonly Guid Second = Guid.NewGuid();

            public int BuildTree(Node rootNode)
            {
                rootNode.Nodes.Add("First").Tag = Guid.NewGuid() + ":First";
                rootNode.Nodes.Add("Second").Tag = Second + ":Second";
                return 2;
            }
        }

        [Fact]
        public void DynamicStructureTree_LoadsTheNamedBuilderAndSelectsTheStoredFragment()
        {
            var page = new Page();
            // The builder is named by its assembly-qualified type name, and FragmentIDs holds the
            // ID of the second node only.
            var tree = new DynamicStructureTree { TreeBuilderFullTypeName = typeof(TwoCategoriesBuilder).AssemblyQualifiedName, FragmentIDs = new[] { TwoCategoriesBuilder.Second } };
            page.Controls.Add(tree);
            var root = new Node();

            tree.LoadTree(root);

            Assert.Equal(new[] { "First", "Second" }, new[] { root.Nodes[0].Text, root.Nodes[1].Text });
            Assert.False(root.Nodes[0].Selected);
            // Only the node whose tag carries the stored ID ends up selected.
            Assert.True(root.Nodes[1].Selected);
        }

        private static string Render(Control control)
        {
            var text = new StringWriter();
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        /// <summary>
        /// Cases: shown on load and not closed is visible; not shown on load is hidden; shown on
        /// load but posted as closed is hidden.
        /// </summary>
        [Theory]
        [InlineData(true, "", false)]
        [InlineData(false, "", true)]
        [InlineData(true, "true", true)]
        public void InformationBar_ShowsTheEncodedMessageUntilClosed(bool showOnLoad, string postedClosed, bool hidden)
        {
            // The message holds markup, to check that it is encoded. The posted field named after
            // the bar's UniqueID plus "$closed" carries the close state.
            var bar = new InformationBar { ID = "Info", ShowOnPageLoad = showOnLoad, Message = "<b>failed</b>", Type = InformationBar.InformationType.Error };
            ((IPostBackDataHandler)bar).LoadPostData(bar.UniqueID, new NameValueCollection { { bar.UniqueID + "$closed", postedClosed } });

            string html = Render(bar);

            // The Error type gives the CSS class InformationBarError.
            Assert.Contains("&lt;b&gt;failed&lt;/b&gt;", html);
            Assert.Contains("InformationBarError", html);
            Assert.Equal(hidden, html.Contains("display:none"));
        }

        [Fact]
        public void ReadOnlyPickers_PrintTheirValueInTheirMode()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the formats to month/day/year and 24-hour time. The
            // finally block restores the thread's culture so other tests keep their own.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var value = new DateTime(2026, 12, 13, 15, 30, 0);
                // The same value prints as date only, time only, or both, depending on the picker.
                Assert.Equal("12/13/2026", Render(new BaseDatePicker { ReadOnly = true, SelectedDate = value }));
                Assert.Equal("15:30", Render(new BaseTimePicker { ReadOnly = true, SelectedDate = value }));
                Assert.Equal("12/13/2026 15:30", Render(new BaseDateTimePicker { ReadOnly = true, SelectedDate = value }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
