using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.Shared;
using System.Drawing;
using System;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    public class BasePopupMenu: BasicMenu
    {
        public BasePopupMenu()
        {
            this.WebMenuTarget =  WebMenuTarget.Level;
            this.BorderColor = ColorTranslator.FromHtml("#F6F7F8");
            this.BorderStyle = BorderStyle.Solid;
            this.Cursor = Cursors.Pointer;
            this.HoverItemStyle.CssClass = "popupHoverItem";
            this.ItemStyle.CssClass = "popupItem";
            this.SeparatorStyle.CssClass = "popupItemSeparator";
            this.CssClass = "popupMenu";
            this.XPSpacerImage = "/SPS/Images/empty.png";
        }

        /// <summary>
        /// Levels are cleared before base.OnLoad, which may bind data.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            // Split 2285: Every Element (BaseMenu Subclasses) which is placed an the page must not contain levels
            // otherwise the rendering speed decrase (after approx 50 Menus) significantly! - 
            // Clearing the Levels appears to solve this 
            this.Levels.Clear();
            base.OnLoad(e);
        }
    }
}
