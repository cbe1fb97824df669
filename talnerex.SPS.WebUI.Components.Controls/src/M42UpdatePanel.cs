/*
 * An UpdatePanel that registers its client script file with the page during pre-render, before the
 * base pre-render runs.
 */
using System;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class M42UpdatePanel : UpdatePanel
    {
        protected override void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, @"/SPS/Controls/M42UpdatePanel.js");
            base.OnPreRender(e);
        }
    }
}
