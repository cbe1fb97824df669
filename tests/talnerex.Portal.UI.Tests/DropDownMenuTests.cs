/*
 * Checks DropDownMenu's postback handling and data binding. A posted value selects the matching
 * bound entry and raises ItemClick. Binding through DataSourceID fills Items from an
 * ObjectDataSource whose select method is Languages.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class DropDownMenuTests
    {
        [Theory]
        [InlineData("de", "Deutsch")]
        [InlineData("xx", null)]
        public void PostBack_SelectsTheClickedEntryAndRaisesItemClick(string posted, string expectedText)
        {
            // Bound as the header navigation binds its languages.
            var menu = new DropDownMenu();
            menu.DataSource = new List<DropDownMenuItem> { new DropDownMenuItem("English", "en") { Selected = true }, new DropDownMenuItem("Deutsch", "de") };
            menu.DataBind();
            DropDownMenuEventArgs raised = null;
            menu.ItemClick += (s, e) => raised = e;

            ((IPostBackEventHandler)menu).RaisePostBackEvent(posted);

            Assert.NotNull(raised);
            Assert.Equal(expectedText, raised.Item == null ? null : raised.Item.Text);
            // If the posted value matches no entry, ItemClick still fires with a null Item and the
            // entry bound as selected stays selected. If it matches, the first entry loses its
            // selection.
            Assert.Equal(expectedText == null, menu.Items[0].Selected);
        }

        /// <summary>
        /// Public and static so that ObjectDataSource can call it from the type name and method
        /// name alone.
        /// </summary>
        public static List<DropDownMenuItem> Languages()
        {
            return new List<DropDownMenuItem> { new DropDownMenuItem("English", "en") { Selected = true }, new DropDownMenuItem("Deutsch", "de") };
        }

        [Fact]
        public void DataBind_ThroughDataSourceID_AddsTheBoundEntries()
        {
            var page = new Page();
            page.Controls.Add(new ObjectDataSource(typeof(DropDownMenuTests).FullName, "Languages") { ID = "languages" });
            var menu = new DropDownMenu { DataSourceID = "languages" };
            page.Controls.Add(menu);

            menu.DataBind();

            Assert.Equal(2, menu.Items.Count);
            Assert.Equal("en", menu.SelectedItem.ItemValue);
        }
    }
}
