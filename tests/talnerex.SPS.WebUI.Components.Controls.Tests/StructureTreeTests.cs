using System;
using talnerex.SPS.WebUI.Components.Controls.Search;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class StructureTreeTests
    {
        [Fact]
        public void DefaultFolderIcon_StructureWithoutFoldersKeepsTheRootIcon()
        {
            var tree = new StructureTree();
            var root = tree.Nodes.Add("Root", Guid.Empty.ToString());

            // The root node is no folder, so setting a default folder icon must leave its ImageUrl
            // unset.
            tree.SetDefaultFolderIcon(Guid.NewGuid());

            Assert.Null(root.ImageUrl);
        }
    }
}
