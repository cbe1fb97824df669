/*
 * Checks that Popup doesn't act as a naming container. A button inside it, placed under a
 * PlaceHolder, is named by the Page, so its UniqueID is just its own ID.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class PopupTests
    {
        [Fact]
        public void Popup_children_are_named_by_the_page()
        {
            var page = new Page();
            var holder = new PlaceHolder { ID = "holder" };
            page.Controls.Add(holder);
            var popup = new Popup { ID = "confirm" };
            var button = new Button { ID = "ok" };
            popup.Controls.Add(button);
            holder.Controls.Add(popup);

            Assert.Same(page, popup.NamingContainer);
            Assert.Equal("ok", button.UniqueID);
        }
    }
}
