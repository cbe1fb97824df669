/*
 * Fills a navigator tree with the user's catalog categories, one node per category, recursing into
 * each category's Children so the tree follows the same nesting; every node starts collapsed.
 */
using System.Collections.Generic;
using System.Web;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.Portal.Client.Catalog;

namespace talnerex.Portal.UI.Components
{
    public class PortalCategoriesTreeBuider : IDynamicStructureTreeBuilder
    {
        public int BuildTree(Node rootNode)
        {
            List<Category> categories = CatalogHelper.GetUserCategories(false);
            BuildNodesForCategories(categories, rootNode.Nodes);

            // The count covers top-level categories only, not the nested nodes.
            return categories.Count;
        }

        private static void BuildNodesForCategories(List<Category> categories, Nodes nodes)
        {
            foreach (Category category in categories)
            {
                Node node = nodes.Add(category.Name);
                // The name is URL-encoded, so a colon in it becomes %3A and the first colon in the
                // tag always ends the id.
                string tag = string.Format("{0}:{1}", category.Id, HttpUtility.UrlEncode(category.Name));
                node.Tag = tag;
                node.Expanded = false;

                BuildNodesForCategories(category.Children, node.Nodes);
            }
        }
    }
}
