/*
 * UltraWebTree subclass whose constructor applies shared tree defaults. These are CSS classes for
 * hover, selected and normal nodes, an extra disabled style, 18px nodes with 5px left padding and
 * 20px indentation, and plus/minus expander images. It also sets classic tree behavior, full-node
 * selection, editing, no auto postback, 100% height and manual load-on-demand. OnPreRender
 * resolves the tree and shared script names and the image directory, then calls the base
 * prerender.
 */
using System;
using Infragistics.WebUI.Shared.Util;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.WebUI.Components.Logic;
using WebTreeTarget = Infragistics.WebUI.UltraWebNavigator.WebTreeTarget;

namespace talnerex.SPS.WebUI.Components.Controls.Trees
{
    public class BaseTree : UltraWebTree
    {
        public BaseTree()
        {
            HoverNodeStyle.CssClass = "MainTreeHoverClass";
            SelectedNodeStyle.CssClass = "MainTreeHiliteClass";
            NodeStyle.CssClass = "treeNodeStyle";
            ExpandAnimation = ExpandAnimation.None;
            BackColor = System.Drawing.Color.White;
            // A gray style with the MainTreeDisabledClass class is added to the tree's Styles
            // collection.
            var disabledSyle = new System.Web.UI.WebControls.Style
            { ForeColor = System.Drawing.Color.LightGray, CssClass = "MainTreeDisabledClass" };
            Styles.Add(disabledSyle);
            NodeStyle.Height = System.Web.UI.WebControls.Unit.Pixel(18);
            NodePaddings.Left = System.Web.UI.WebControls.Unit.Pixel(5);
            Indentation = 20;
            ExpandImage = "/SPS/Images/tree_plus.png";
            CollapseImage = "/SPS/Images/tree_minus.png";
            WebTreeTarget = WebTreeTarget.ClassicTree;

            DefaultImage = "ig_treeFolder.gif";
            DefaultSelectedImage = "ig_treeFolderOpen.gif";
            FullNodeSelect = true;
            Cursor = Infragistics.WebUI.Shared.Cursors.Default;
            Editable = true;
            AutoPostBack = false;
            Selectable = true;
            Height = System.Web.UI.WebControls.Unit.Percentage(100);
            LoadOnDemand = LoadOnDemand.Manual;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The resolved paths are set in prerender, ahead of base.OnPreRender, so they are in
            // place before the tree renders.
            JavaScriptFilename = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_webtree.js", this));
            JavaScriptFileNameCommon = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_shared.js", this));
            ImageDirectory = ClientScript.ResolveImageDirectory(String.Empty, this);

            base.OnPreRender(e);
        }
    }
}
