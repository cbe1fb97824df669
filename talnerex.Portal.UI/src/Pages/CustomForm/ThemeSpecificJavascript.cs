/*
 * List of script files configured in markup. With ParseChildren(true), nested ScriptItem elements
 * fill Scripts, and each Src is registered through ScriptHelper in list order at pre-render.
 * Render is empty, so the control writes no HTML of its own.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.Portal.UI.Pages.CustomForm
{
    [ParseChildren(true)]
    public class ThemeSpecificJavascript:WebControl
    {
        private List<ScriptItem> _scripts = new List<ScriptItem>();

        public List<ScriptItem> Scripts
        {
            get { return _scripts; }
            set { _scripts = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            foreach (ScriptItem script in this.Scripts)
            {
                // Src is passed exactly as written, without resolving a ~ path.
                ScriptHelper.RegisterScriptFile(script.Src);

            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
        }

    }
    public class ScriptItem
    {
        private string _src;

        public string Src
        {
            get { return _src; }
            set { _src = value; }
        }
    }
}
