/*
 * Renders the Announcement control straight to a string and checks its HTML: subjects are encoded
 * while messages stay markup, the rotation script appears only with more than one announcement,
 * and an empty list shows its resource text instead of items.
 */
using System;
using System.IO;
using System.Web.UI;
using talnerex.Portal.UI.Controls;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class AnnouncementTests
    {
        private static string Render(Announcement control)
        {
            var text = new StringWriter();
            // RenderControl runs without a page, so the output depends only on the properties set
            // by each test.
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        [Fact]
        public void Ticker_ShowsTheFirstAnnouncementAndRotatesOnlyWhenThereAreMore()
        {
            var one = new AnnouncementInfo { Subject = "Maintenance <Sunday>", Message = "<b>down</b>", CreatedOn = new DateTime(2026, 1, 2) };
            var two = new AnnouncementInfo { Subject = "New phones", Message = "in stock" };

            string single = Render(new Announcement { Announcements = new[] { one }, MillisecondsBetweenAnnouncements = 5000 });
            string both = Render(new Announcement { Announcements = new[] { one, two }, MillisecondsBetweenAnnouncements = 5000 });

            // The subject is HTML-encoded but the message is written as markup.
            Assert.Contains("Maintenance &lt;Sunday&gt;", single);
            Assert.Contains("<b>down</b>", single);
            Assert.DoesNotContain("setInterval", single);
            Assert.Contains("setInterval", both);
            Assert.Contains("5000", both);
            // Splitting yields one more piece than there are matches, so this expects exactly one
            // hidden item: the first shows, the second waits.
            Assert.Equal(1, both.Split(new[] { "display:none" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void EmptyTicker_ShowsTheEmptyListTextInsteadOfItems()
        {
            string html = Render(new Announcement { Announcements = new AnnouncementInfo[0], EmptyListMessageResourceID = "Announcement_EmptyMessage" });

            Assert.Contains("announcementEmpty", html);
            Assert.Contains("Announcement_EmptyMessage", html);
            Assert.DoesNotContain("announcementItem", html);
        }
    }
}
