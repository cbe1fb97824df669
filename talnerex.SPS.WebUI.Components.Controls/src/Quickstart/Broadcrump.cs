/*
 * Renders a breadcrumb trail as an HTML table. It starts at Item and follows Parent links up to
 * the root, then writes each node as a link that calls ChangeContentFrameSrc with the node's Url,
 * with a divider image between nodes. The last node, which is Item itself, is written as a plain
 * anchor with no link. RenderBeginTag and RenderEndTag write the table markup around the contents
 * in place of WebControl's own tag, and nothing goes inside it when Item is null.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.UI.WebControls.WebParts;
using talnerex.SPS.Security;
using System.Drawing.Design;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:Broadcrump runat=server></{0}:Broadcrump>")]
    public class Broadcrump : WebControl
    {
        private IBreadcrumpsTreeItem _item;
        private const string _template = @"<div class=""StripItem""><a class=""BroadItem underlineItem"" href=""javascript:{0}"">{1}</a></div>";
        /// <summary>
        /// The {0} slot is left out, so this template takes the same two Format arguments as
        /// _template and ignores the script.
        /// </summary>
        private const string _noUnderlineTemplate = @"<div class=""StripItem""><a class=""BroadItem"">{1}</a></div>";
        private const string _imgTemplate = @"<div class=""StripItemDivider""><img src=""{0}"" alt="""" class=""stripItemDividerImage""/></div>";
        /// <summary>
        /// Default divider image, placed into {0} of _imgTemplate; it can be replaced through the
        /// Image property.
        /// </summary>
        private string _image = "/SPS/Images/arrowBlack.png";
        /// <summary>
        /// Builds the trail root first: the leaf is added, then each parent is inserted at index 0,
        /// so leaf C with parent B and root A gives [A, B, C]. The loop ends only on a null Parent,
        /// so a cycle of Parent links would never stop, and leaf must not be null.
        /// </summary>
        private List<IBreadcrumpsTreeItem> GetTree(IBreadcrumpsTreeItem leaf)
        {
            List<IBreadcrumpsTreeItem> result = new List<IBreadcrumpsTreeItem>();
            result.Add(leaf);

            while (leaf.Parent != null)
            {
                result.Insert(0, leaf.Parent);
                leaf = leaf.Parent;
            }

            return result;
        }

        public Broadcrump()
        {
        }

        public Broadcrump(IBreadcrumpsTreeItem item)
            : this()
        {
            Item = item;
        }

        public IBreadcrumpsTreeItem Item
        {
            get { return _item; }
            set { _item = value; }
        }


        public string Image
        {
            get { return _image; }
            set { _image = value; }
        }


        /// <summary>
        /// Writes the opening table, row, cell and container div; the matching closing markup is in
        /// RenderEndTag.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            writer.Write(
            "<table cellspacing=\"0\" cellpadding=\"0\" class=\"StripLine\">\r\n"
            + "            <tr>\r\n"
            + "                <td class='NavHeaderText'><div class='breadCrumbContainer'>");
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            if (Item == null)
                return;

            // Counts only non-null nodes, and the count is compared with items.Count to spot the
            // last node.
            int counter = 0;
            List<IBreadcrumpsTreeItem> items = GetTree(Item);

            // string.Join puts a divider between entries but not before the first or after the
            // last, so three nodes give link, divider, link, divider, plain entry.
            output.Write(
                string.Join(
                    string.Format(_imgTemplate, Image),
                    items.ConvertAll<string>(
                        delegate(IBreadcrumpsTreeItem item)
                        {
                            if (item != null)
                            {
                                ++counter;

                                string template = _template;

                                // The current node is drawn without href or underline class, so it
                                // cannot be clicked.
                                if (counter == items.Count)
                                    template = _noUnderlineTemplate;

                                // The Title is HTML-encoded. The Url is placed between single
                                // quotes inside the ChangeContentFrameSrc call: it is
                                // JavaScript-encoded, its '%' escaped because a javascript: href
                                // is percent-decoded, and attribute-encoded for the href.
                                return string.Format(
                                    template,
                                    string.Format("ChangeContentFrameSrc('{0}')", HtmlEncoder.HtmlAttributeEncode(item.Url.JavaScriptStringEncode().Replace("%", "\\u0025"))),
                                    HtmlEncoder.HtmlEncode(item.Title));
                            }
                            else
                                return string.Empty;
                        }
                    ).ToArray()
                )
            );
        }

        /// <summary>
        /// Closes the div, cell, row and table opened in RenderBeginTag; change the two together.
        /// </summary>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            writer.Write("</div></td>"
            + "\r\n            </tr>\r\n        </table>");
        }
    }
}
