/*
 * Tests that ButtonsHelper.ColorButtonWithHighestPriority, given each button's priority, marks
 * exactly one visible button as major.
 */
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class ButtonsHelperTests
    {
        // Priorities of three buttons, which of them are visible, and the index that must end up major.
        [Theory]
        [InlineData(new[] { 2, 4, 5 }, new[] { true, true, true }, 0)]
        [InlineData(new[] { 2, 4, 1 }, new[] { true, true, false }, 0)]
        [InlineData(new[] { 3, 3, 5 }, new[] { true, true, true }, 1)]
        [InlineData(new[] { 5, 4, 2 }, new[] { false, true, true }, 2)]
        public void ColorButtonWithHighestPriority_MakesExactlyOneVisibleButtonMajor(int[] priorities, bool[] visible, int expectedMajor)
        {
            var buttons = priorities.Select((p, i) => new PortalButton { Visible = visible[i] }).ToList();
            var dict = new Dictionary<PortalButton, int>();
            for (int i = 0; i < buttons.Count; i++)
                dict.Add(buttons[i], priorities[i]);

            // The rows expect the lowest number to win among visible buttons: in the second row
            // the hidden button with 1 is ignored, in the fourth the 2 wins because the 5 is
            // hidden, and in the third the tie of 3 and 3 goes to the later button.
            ButtonsHelper.ColorButtonWithHighestPriority(dict);

            Assert.True(buttons[expectedMajor].IsMajor);
            // Only visible buttons are counted, so a hidden button's IsMajor does not affect this
            // check.
            Assert.Equal(1, buttons.Count(b => b.Visible && b.IsMajor));
        }
    }
}
