/*
 * Checks that refreshing a standard tree-view text-box link with an empty path still renders the
 * container for its class, with an empty value.
 */
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class TreeViewTextBoxLinkAjaxTests
    {
        [Fact]
        public void StandardTreeLink_RefreshedWithAnEmptyPath_RendersNoNode()
        {
            // The info is passed as the serialized string the service takes; 'Site' is the name in
            // the container div id asserted below.
            var info = new TreeViewTextBoxLinkInfo(TreeViewDisplayMode.Standard, false, "Location", false, null, null, null, "", "Site", "Name", "Parent", null, FilterMode.Grid, null, null);

            var holder = AjaxServices.RefreshTreeViewTextBoxLinkControl("", SerializeHelper.Serialize(info));

            Assert.Contains("Site_ContainerDiv", holder.Content);
            Assert.Equal("", holder.Value);
        }
    }
}
