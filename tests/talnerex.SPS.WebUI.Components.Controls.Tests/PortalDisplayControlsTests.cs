/*
 * Renders three display controls to HTML and checks the markup by counting marker substrings: a
 * progress chain with two steps and a sub-step, a journal list bound to two entries, and a
 * five-star rating that also reads a posted value. The shared Render helper writes a control
 * through an HtmlTextWriter into a string. Each test therefore builds its control in code and
 * needs no page or request.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Controls;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Web.UI.Controls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    /// <summary>The display controls the support and catalog pages show: progress chain, journal, rating.</summary>
    public class PortalDisplayControlsTests
    {
        /// <summary>
        /// Returns the control's markup as RenderControl writes it. No page life cycle runs, so
        /// only the properties the test sets shape the output.
        /// </summary>
        private static string Render(Control control)
        {
            var text = new StringWriter();
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        [Fact]
        public void ProgressChain_ShowsEachStepWithItsSubStepsAndMarksTheActiveOne()
        {
            var chain = new ProgressChain
            {
                ProgressItems = new[]
                {
                    new ProgressChainLink { Title = "Submitted", Text2 = "01.02.2026", ImageSkinID = "imageSubmittedOrder" },
                    new ProgressChainLink { Title = "Approval", IsActiveStep = true, Description = "waiting &amp; more",
                        ChildItems = new[] { new ProgressChainLink { Title = "Manager", Text1 = "open" } } },
                }
            };

            string html = Render(chain);

            // Splitting on a marker and subtracting one counts how often it occurs: two matches
            // give three pieces. Three links exist, but the Manager sub-step adds no cell with
            // this prefix.
            Assert.Equal(2, html.Split(new[] { "<td class=\"ProgressChainLink" }, StringSplitOptions.None).Length - 1);
            // One arrow for two top-level steps, placed between them.
            Assert.Equal(1, html.Split(new[] { "ProgressChainArrow" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("ProgressChainLinkActive", html);
            Assert.True(html.IndexOf("Submitted") < html.IndexOf("Approval") && html.IndexOf("Approval") < html.IndexOf("Manager"));
            // The description is expected verbatim with its entity, so the control writes it
            // without encoding it again.
            Assert.Contains("waiting &amp; more", html);
        }

        [Fact]
        public void JournalEntryList_BindsTheEntriesAndRaisesDataBound()
        {
            var list = new JournalEntryList
            {
                DataSource = new[]
                {
                    new JournalObjectEntry { Id = Guid.NewGuid(), EntryType = 100, Body = "<p>first</p>" },
                    new JournalObjectEntry { Id = Guid.NewGuid(), EntryType = 104, Body = "second" },
                }
            };
            // -1 shows that the handler never ran. After DataBind it must hold the item count seen
            // inside DataBound, which proves the items exist by the time the event fires.
            int boundCount = -1;
            list.DataBound += (sender, e) => boundCount = ((JournalEntryList)sender).Items.Count;

            list.DataBind();

            Assert.Equal(2, boundCount);
            // Items keep the order of the data source, so index 1 is the second entry.
            Assert.Equal("second", list.Items[1].Body);
            string html = Render(list);
            // The body markup appears in the output unencoded, and in entry order.
            Assert.Contains("<p>first</p>", html);
            Assert.True(html.IndexOf("first") < html.IndexOf("second"));
        }

        /// <summary>
        /// Rows: a posted 4 replaces 3; 9 ends as 5; a non-number leaves 3; a read-only rating
        /// ignores the posted 1.
        /// </summary>
        [Theory]
        [InlineData(3, "4", false, 4)]
        [InlineData(3, "9", false, 5)]
        [InlineData(3, "x", false, 3)]
        [InlineData(3, "1", true, 3)]
        public void Rating_FillsValueStarsAndTakesThePostedValueUnlessReadOnly(int value, string posted, bool readOnly, int expected)
        {
            var rating = new Rating { ID = "rating", Value = value, ReadOnly = readOnly };

            // Rendered before the post is loaded, so the star counts below reflect the original
            // value, not the posted one.
            string html = Render(rating);
            rating.LoadPostData("rating", new NameValueCollection { { "rating", posted } });

            Assert.Equal(value, html.Split(new[] { "class=\"RatingStar RatingStarFilled\"" }, StringSplitOptions.None).Length - 1);
            // Five stars in all: value filled and the rest empty, e.g. 3 filled and 2 empty.
            Assert.Equal(5 - value, html.Split(new[] { "class=\"RatingStar RatingStarEmpty\"" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(expected, rating.Value);
        }
    }
}
