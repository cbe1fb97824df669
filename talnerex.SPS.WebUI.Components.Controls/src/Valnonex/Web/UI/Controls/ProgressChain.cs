/*
 * Renders a list of steps as a one-row table of step cells with arrow cells between them. Each
 * cell holds the step's image and texts and, below them, its sub-steps. The steps live in a field
 * set through ProgressItems, and setting them marks the child controls stale. CreateChildControls
 * then rebuilds the table on the next EnsureChildControls call, from OnPreRender or
 * RenderContents. Only the client function name is kept in ViewState, so the steps must be set
 * again on every request, or an empty table renders.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Shows the steps of an order, booking or change side by side (submitted, approval,
    /// provisioning, ...): each step with its image, title and texts, the active one marked, its
    /// sub-steps listed below it. Once rendered, the client function OnClientRebuildChainFunctionName
    /// (if the page defines it) is called with the chain's client id, so page scripts can lay it out.
    /// </summary>
    public class ProgressChain : WebControl
    {
        /// <summary>
        /// Never null, because the setter turns null into an empty array, so CreateChildControls
        /// can loop without checks.
        /// </summary>
        private ProgressChainLink[] _progressItems = new ProgressChainLink[0];

        public ProgressChain()
            : base(HtmlTextWriterTag.Div)
        {
            CssClass = "ProgressChain";
        }

        /// <summary>The steps in order; null is taken as no steps.</summary>
        public ProgressChainLink[] ProgressItems
        {
            get { return _progressItems; }
            set
            {
                _progressItems = value ?? new ProgressChainLink[0];
                // Forces a rebuild, so steps assigned after the table was built show instead of
                // the old ones.
                ChildControlsCreated = false;
            }
        }

        public string OnClientRebuildChainFunctionName
        {
            get { return ViewState["OnClientRebuildChainFunctionName"] as string ?? string.Empty; }
            set { ViewState["OnClientRebuildChainFunctionName"] = value; }
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from adding a second table next to the first.
            Controls.Clear();
            var table = new HtmlTable { CellPadding = 0, CellSpacing = 0 };
            table.Attributes["class"] = "ProgressChainTable";
            var row = new HtmlTableRow();
            table.Rows.Add(row);
            for (int i = 0; i < _progressItems.Length; i++)
            {
                // Arrows go only between steps: three steps give five cells (step, arrow, step,
                // arrow, step).
                if (i > 0)
                {
                    var arrow = new HtmlTableCell();
                    arrow.Attributes["class"] = "ProgressChainArrow";
                    row.Cells.Add(arrow);
                }
                var cell = new HtmlTableCell();
                cell.Attributes["class"] = _progressItems[i].IsActiveStep ? "ProgressChainLink ProgressChainLinkActive" : "ProgressChainLink";
                cell.Controls.Add(CreateLink(_progressItems[i], "ProgressChainLinkContent"));
                ProgressChainLink[] childs = _progressItems[i].ChildItems;
                // A null or empty ChildItems adds no child container, so a step without sub-steps
                // renders no empty div.
                if (childs != null && childs.Length > 0)
                {
                    var childContainer = new HtmlGenericControl("div");
                    childContainer.Attributes["class"] = "ProgressChainChildItems";
                    foreach (ProgressChainLink child in childs)
                    {
                        // Active sub-steps get the same ProgressChainLinkActive class as active
                        // top steps, paired with ProgressChainChildItem instead of
                        // ProgressChainLink.
                        childContainer.Controls.Add(CreateLink(child, child.IsActiveStep ? "ProgressChainChildItem ProgressChainLinkActive" : "ProgressChainChildItem"));
                    }
                    cell.Controls.Add(childContainer);
                }
                row.Cells.Add(cell);
            }
            Controls.Add(table);
        }

        /// <summary>The texts are written as given: the callers encode them.</summary>
        private static Control CreateLink(ProgressChainLink link, string cssClass)
        {
            var container = new HtmlGenericControl("div");
            container.Attributes["class"] = cssClass;
            // Decoding before the output encoding keeps already encoded text from showing its
            // entities: "a &amp; b" becomes "a & b" and is written back as "a &amp; b".
            if (!string.IsNullOrEmpty(link.Description))
                container.Attributes["title"] = HttpUtility.HtmlDecode(link.Description); // the attribute is encoded on rendering
            // ImageUrl wins when both are set, and the skin id is used only without a URL. With
            // neither, no image is added.
            if (!string.IsNullOrEmpty(link.ImageUrl) || !string.IsNullOrEmpty(link.ImageSkinID))
            {
                var image = new Image { CssClass = "ProgressChainLinkImage" };
                if (!string.IsNullOrEmpty(link.ImageUrl))
                    image.ImageUrl = link.ImageUrl;
                else
                    image.SkinID = link.ImageSkinID;
                container.Controls.Add(image);
            }
            AddText(container, link.Title, "ProgressChainLinkTitle");
            AddText(container, link.Text1, "ProgressChainLinkText1");
            AddText(container, link.Text2, "ProgressChainLinkText2");
            return container;
        }

        private static void AddText(Control container, string text, string cssClass)
        {
            // Null or empty texts add nothing, so a step with only a title renders a single text
            // div.
            if (string.IsNullOrEmpty(text))
                return;
            var div = new HtmlGenericControl("div") { InnerHtml = text };
            div.Attributes["class"] = cssClass;
            container.Controls.Add(div);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Builds the table here too, for rendering without a preceding OnPreRender; when the
            // table already exists this does nothing.
            EnsureChildControls();
            base.RenderContents(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            EnsureChildControls();
            base.OnPreRender(e);
            string functionName = OnClientRebuildChainFunctionName;
            // Without a page or a function name, no script is registered.
            if (Page != null && !string.IsNullOrEmpty(functionName))
            {
                // The script is keyed by ClientID, so each chain registers once per page. With
                // function "relayout" and client id "ctl00_chain" it writes: if (typeof(relayout)
                // == 'function') { relayout('ctl00_chain'); }. A page without that function
                // therefore gets no script error. The doubled braces are format escapes.
                Page.ClientScript.RegisterStartupScript(GetType(), ClientID,
                    string.Format("if (typeof({0}) == 'function') {{ {0}('{1}'); }}", functionName, ClientID), true);
            }
        }
    }
}
