/*
 * Gathers small checks of web UI helpers. They cover a print container found among a control's
 * ancestors, per-user properties in the UserProfileManager singleton, and the ajax profile service
 * that binds calls to the current principal. They also cover joining strings with a separator and
 * a bit set read back as a query string. The profile tests use fresh guids, so entries left in the
 * shared singleton by one test do not affect another.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Web.UI.WebControls;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Web.UI.Controls;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Logic.UserProfile;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class WebUiJobsTests
    {
        /// <summary>
        /// Implementing IPrintContainer is all the helper looks for.
        /// </summary>
        private class PrintPanel : Panel, IPrintContainer
        {
        }

        [Fact]
        public void IsContainerForPrint_TrueOnlyBelowAPrintContainer()
        {
            var print = new PrintPanel();
            var inner = new Panel();
            var label = new Label();
            print.Controls.Add(inner);
            inner.Controls.Add(label);

            // The label sits two levels below the print panel and still counts; a label under a
            // plain panel does not.
            Assert.True(PrintViewHelper.IsContainerForPrint(label));
            Assert.False(PrintViewHelper.IsContainerForPrint(new Panel { Controls = { new Label() } }.Controls[0]));
        }

        [Fact]
        public void UserProfile_PropertiesArePerUserAndKeepTheirType()
        {
            Guid user = Guid.NewGuid();
            Guid other = Guid.NewGuid();
            UserProfileManager profiles = UserProfileManager.Instance;

            profiles.SetProperty(user, "Tab.Autorefresh", "true");

            Assert.Equal("true", profiles.GetProperty(user, "Tab.Autorefresh"));
            Assert.True(profiles.ContainsKey(user, "Tab.Autorefresh"));
            Assert.False(profiles.ContainsKey(other, "Tab.Autorefresh"));
            // A user with no stored properties still gets a profile, with a page size of 20.
            Assert.Equal(20, profiles.GetUserProfile(other).GridPageSize);
        }

        [Fact]
        public void AjaxUserProfile_ReadsAndWritesOnlyTheCallersOwnProfile()
        {
            Guid me = Guid.NewGuid();
            Guid other = Guid.NewGuid();
            UserProfileManager.Instance.SetProperty(other, "Tab.Autorefresh", "true");
            IPrincipal previous = Thread.CurrentPrincipal;
            // The principal's user id is me; the service compares requested ids against it, and
            // finally restores the previous principal.
            Thread.CurrentPrincipal = new SpsPrincipal(new SpsIdentity("me", me, Guid.Empty, Guid.Empty, Guid.Empty));
            try
            {
                var ajax = new AjaxUserProfile();
                ajax.SetPropertyByUserID(me, "Tab.Autorefresh", "false");

                // Guid.Empty reads the caller's own profile, which the call above set to false.
                Assert.Equal("false", ajax.GetPropertyByUserID(Guid.Empty, "Tab.Autorefresh"));
                Assert.Throws<UnauthorizedAccessException>(() => ajax.GetPropertyByUserID(other, "Tab.Autorefresh"));
                Assert.Throws<UnauthorizedAccessException>(() => ajax.SetPropertyByUserID(other, "Tab.Autorefresh", "false"));
                // The refused write left the other user's value unchanged.
                Assert.Equal("true", UserProfileManager.Instance.GetProperty(other, "Tab.Autorefresh"));
            }
            finally
            {
                Thread.CurrentPrincipal = previous;
            }
        }

        [Fact]
        public void DumpSeparatedList_JoinsWithTheSeparator()
        {
            Assert.Equal("a; b; c", StringFormat.DumpSeparatedList(new[] { "a", "b", "c" }, "; "));
            // An empty list yields an empty string, with no separator.
            Assert.Equal(string.Empty, StringFormat.DumpSeparatedList(new string[0], "; "));
        }

        /// <summary>
        /// Bit 0 is the first character of the query string and bit 3 the fourth. 21 bytes give 21
        /// × 8 = 168 characters, one per bit.
        /// </summary>
        [Theory]
        [InlineData(0, "1000")]
        [InlineData(3, "0001")]
        public void BitExt_SetBitIsReadBackInTheQueryString(int bit, string firstFour)
        {
            var bits = new BitExt(new byte[21]);

            bits.SetBit(bit, true);

            Assert.Equal(firstFour, bits.GetQueryString.Substring(0, 4));
            Assert.Equal(168, bits.GetQueryString.Length);
        }
    }
}
