/*
 * UltraWebToolbar subclass that sets layout defaults in its constructor: 25px height when unset,
 * 80px item width, right-aligned text, zero spacing and padding, and a parent browser target. The
 * ToolbarStyle setter appends the style name as a CSS class suffix to the toolbar and to its
 * hover, default, selected and button styles. OnPreRender resolves the script and image paths
 * before base rendering. FixToolBar registers a jQuery startup script that adjusts rendered
 * buttons and labels in the browser.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraWebToolbar;
using Style = Infragistics.WebUI.UltraWebToolbar.Style;
using Align = Infragistics.WebUI.Shared.Align;
using Infragistics.WebUI.Shared.Util;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.Toolbars
{
    public class BasicToolbar : UltraWebToolbar
    {
        private ToolbarStyle toolbarStyle;

        public BasicToolbar()
            : base()
        {
            ItemSpacing = 0;
            MovableImage = "ig_tb_move03.gif";
            if (Height.IsEmpty)
            {
                Height = Unit.Pixel(25);
            }
            ItemWidthDefault = Unit.Pixel(80);
            TextAlign = Infragistics.WebUI.UltraWebToolbar.TextAlign.Right;
            // Assigning through the property runs its setter, so a new toolbar's classes already
            // carry the MainToolbar suffixes.
            ToolbarStyle = ToolbarStyle.MainToolbar; //default  style is main

            ItemSpacing = 0;
            ItemPadding = 0;
            BrowserTarget = BrowserTarget.Parent;
        }




        protected override void OnPreRender(EventArgs e)
        {
            JavaScriptFileName = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_webtoolbar2_2.js", this));
            JavaScriptFileNameCommon = ScriptHelper.FormatScriptName(ClientScript.ResolveJavaScriptFileName("ig_shared.js", this));
            ImageDirectory = ClientScript.ResolveImageDirectory(String.Empty, this);
         
            base.OnPreRender(e);
        }

        /// <summary>
        /// These properties make the base class's hover, default and selected styles readable from
        /// outside the class.
        /// </summary>
        public Style HoverStyle
        {
            get
            {
                return base.HoverStyle;
            }
        }

        public Style DefaultStyle
        {
            get
            {
                return base.DefaultStyle;
            }
        }

        public Style SelectedStyle
        {
            get
            {
                return base.SelectedStyle;
            }
        }

        public ToolbarStyle ToolbarStyle
        {
            get { return toolbarStyle; }
            set
            {
                toolbarStyle = value;

                // Example: for MainToolbar, " MainToolbar" is appended to CssClass and "
                // MainToolbarHover" to the hover class. The setter appends rather than replaces,
                // so setting it twice leaves both suffixes in place.
                String extension =  " " + toolbarStyle.ToString();

                CssClass = CssClass + extension;
                
                HoverStyle.CssClass = HoverStyle.CssClass + extension + "Hover";
                DefaultStyle.CssClass = DefaultStyle.CssClass + extension + "Default";
                SelectedStyle.CssClass = SelectedStyle.CssClass + extension + "Selected";
                ButtonStyle.CssClass = ButtonStyle.CssClass + extension + "Button";
            }
        }

        /// <summary>
        /// The script is registered under a fixed type and key, so it is registered only once per
        /// page however many controls call this. Buttons that have more than one child (image and
        /// text) get 3px right margins. Every button's children are wrapped in a div, and labels
        /// without child elements have their text moved into a div.
        /// </summary>
        public static void FixToolBar(Control control){

            control.Page.ClientScript.RegisterStartupScript(typeof(BasicToolbar), "FixToolbarButtons", @"$(function(){ 
	var buttons = $('.igtb_Button');

	buttons.each(function(){
		var button = $(this);
		if(button.children().length > 1){//image and text
			button.find('img').css({'margin-right':'3px'});
			button.css({'margin-right':'3px'});
		}
		button.children().wrapAll('<div>');
	});

	$('.igtb_Label').each(function(){
		var label = $(this);
		if(label.children().length==0){
			var text=$(this).html();
			label.html('');
			label.append($('<div>').text(text));
		}
	});
});", true);
        }
    }
}
