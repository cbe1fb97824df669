/*
 * Styles the Infragistics tab control during init with fixed CSS classes, a 21-pixel tab height,
 * border rules and background images. Before rendering it registers a jQuery snippet that marks
 * each panel's first table row, and sets the Infragistics script and image paths.
 */
using System;

using Infragistics.WebUI.UltraWebTab;
using System.Web.UI.WebControls;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.Tabs
{
    public class BaseTab : UltraWebTab
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            this.Inititalize();

        }

        protected virtual void Inititalize()
        {
            // Appends rather than replaces, so a CssClass set in markup is kept. The client
            // snippet registered in OnPreRender finds panels by this class.
            this.CssClass += " TabPanel";

            Unit tabPanelHeight = Unit.Pixel(21);
            
            DefaultTabStyle.CssClass = "DefaultTabPanel";
            SelectedTabStyle.CssClass = "SelectedTabPanel";
            DefaultTabSeparatorStyle.CssClass = "DefaultTabSeparator";

            DefaultTabStyle.Height = tabPanelHeight;
            SelectedTabStyle.Height = tabPanelHeight;
            DefaultTabSeparatorStyle.Height = tabPanelHeight;


            // Only the separator stretches to full width; normal and selected tabs keep their
            // natural width plus the 10px side padding set below.
            DefaultTabSeparatorStyle.Width = Unit.Percentage(100);



            DefaultTabStyle.CustomRules = "border: solid 1px #c2c3c6; border-right: none; padding: 0px 10px 0px 10px !important;";
            DefaultTabStyle.BackgroundImage = "/SPS/Images/NavigatorBack.png";
            
            
            SelectedTabStyle.CustomRules = "border: solid 1px #c2c3c6; border-right: none; border-bottom: none; padding: 0px 10px 0px 10px !important;";
            SelectedTabStyle.BackgroundImage = "/SPS/Images/SelectedTabBackGroundImage.png";
            

        }

        protected override void OnPreRender(EventArgs e)
        {

            // Registered under this type and key, so a page with several tabs emits the script
            // once. It relies on $ being jQuery on the page.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "IdentifyTabHeader", "<script lang=\"jscript\">$(function(){$('.TabPanel').each(function () {$(this).find('tr:first').addClass('TabPanelHeader');});})</script>");


            // Every path is assigned before base.OnPreRender, so the base rendering already sees
            // these values.
            JavaScriptFileName = ScriptHelper.FormatScriptName(Infragistics.WebUI.Shared.Util.ClientScript.ResolveJavaScriptFileName("ig_webtab.js", this));
            JavaScriptFileNameCommon = ScriptHelper.FormatScriptName(Infragistics.WebUI.Shared.Util.ClientScript.ResolveJavaScriptFileName("ig_shared.js", this));

            ImageDirectory = Infragistics.WebUI.Shared.Util.ClientScript.ResolveImageDirectory(String.Empty, this);
            base.OnPreRender(e);
        }

    }
}
