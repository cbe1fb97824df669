/*
 * Checks the HTML that CatalogItemsHtmlHelper builds for a catalog cell. A cell holds an image
 * from an icon path, an optional radio button, and encoded text after the control.
 */
using talnerex.Portal.WebUI.Controls.CatalogControls;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class CatalogItemsHtmlHelperTests
    {
        [Fact]
        public void SetMemberCellRendersGroupedDisabledChoiceIconAndEncodedName()
        {
            var icon = CatalogItemsHtmlHelper.CreateHtmlImage(CatalogItemsHtmlHelper.GetIconPath(CombinedServiceType.Bundle));
            // The arguments are the text, the group name and two flags; the asserts show this call
            // gives a radio that is both checked and disabled.
            var radio = CatalogItemsHtmlHelper.CreateRadioButton("Mail & Archive", "group1", true, false);

            string html = CatalogItemsHtmlHelper.GetCellOutherHtml(CatalogItemsHtmlHelper.CreateCellContent(icon, radio, null, "Mail & Archive"), null);

            Assert.Contains("src=\"/SPS/Images/Icons/16x16/elements.png\"", html);
            Assert.Contains("name=\"group1\"", html);
            Assert.Contains("checked", html);
            Assert.Contains("disabled", html);
            Assert.Contains("Mail &amp; Archive", html);
            // Inside the cell, the radio comes before the icon.
            Assert.True(html.IndexOf("type=\"radio\"") < html.IndexOf("<img"));
        }

        [Fact]
        public void CellTextIsAppendedEncodedAfterTheControl()
        {
            var icon = CatalogItemsHtmlHelper.CreateHtmlImage("Icons/16x16/elements_selection.png");

            string html = CatalogItemsHtmlHelper.GetCellOutherHtml(icon, "<Office>");

            // The text follows a non-breaking space and is HTML-encoded.
            Assert.EndsWith("&nbsp;&lt;Office&gt;", html);
        }
    }
}
