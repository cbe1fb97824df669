/*
 * Checks two StructureTree actions. Setting a default folder icon must leave the root icon as it
 * is when the structure has no folders. Moving a folder down below its own sub folder must rewrite
 * the parent links in both node tables so that no node is its own ancestor.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer;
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

            // A random structure ID with no folder rows; the root's ImageUrl must stay unset.
            tree.SetDefaultFolderIcon(Guid.NewGuid());

            Assert.Null(root.ImageUrl);
        }

        [Fact]
        public void MoveNodeDown_LeavesNoParentCycle()
        {
            // Passing true lets Activator use SPSObject's nonpublic constructor.
            var spsObject = (SPSObject)Activator.CreateInstance(typeof(SPSObject), true);
            DataTable nodes = spsObject.ObjectDataSet.Tables.Add("SPSContentClassStructureNodeStatic");
            DataTable childNodes = spsObject.ObjectDataSet.Tables.Add("ChildNodes");
            foreach (DataTable table in new[] { nodes, childNodes })
            {
                table.Columns.Add("ID", typeof(Guid));
                table.Columns.Add("ParentNode", typeof(Guid));
                table.PrimaryKey = new[] { table.Columns[0] };
            }
            // Relation from a node ID to its child rows' ParentNode; the last argument creates no
            // constraints.
            spsObject.ObjectDataSet.Relations.Add("SPSContentClassStructureNodeStatic.ChildNodes", nodes.Columns["ID"], childNodes.Columns["ParentNode"], false);
            Guid folder = Guid.NewGuid(), subFolder = Guid.NewGuid();
            foreach (DataTable table in new[] { nodes, childNodes })
            {
                // The same two rows go into both tables: the folder at the top level and the sub
                // folder under it.
                table.Rows.Add(folder, DBNull.Value);
                table.Rows.Add(subFolder, folder);
            }
            var tree = new StructureTree { SpsObject = spsObject };
            var folderNode = tree.Nodes.Add("Root", Guid.Empty.ToString()).Nodes.Add("Folder", folder);
            folderNode.Nodes.Add("Sub folder", subFolder.ToString());
            tree.SelectedNode = folderNode;

            // The selected folder is moved down past its only child.
            tree.MoveNodeDown();

            foreach (DataTable table in new[] { nodes, childNodes })
            {
                // The sub folder takes the folder's place at the top and becomes its parent, so
                // the tree has no cycle.
                Assert.Equal(subFolder, table.Rows.Find(folder)["ParentNode"]);
                Assert.Equal(DBNull.Value, table.Rows.Find(subFolder)["ParentNode"]);
            }
        }
    }
}
