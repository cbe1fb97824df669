/*
 * Sets up an action panel from optional request flags before the page loads: whether its header,
 * help and links show, plus a CSS class and AJAX type registration that depend on the header.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Ajax;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic.UserProfile;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class ContentDlgTaskPanel : BaseWebForm
    {
        protected ActionPanel _actionPanel;
        protected TabulatorActionDataProvider _dataProvider;

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                if (Request["ShowCaption"] != null)
                {
                    bool showHeader;
                    // ShowCaption counts only when it parses as true; for example "yes" fails to
                    // parse and hides the header.
                    _actionPanel.ShowHeader = bool.TryParse(Request["ShowCaption"], out showHeader) && showHeader;
                }
                // A hidden header gets an extra CSS class, and the AJAX type is registered only
                // when the header is shown.
                if (!_actionPanel.ShowHeader)
                {
                    _actionPanel.CssClass += " ActionPanelInvisibleHeader";
                }
                else
                {
                    Utility.RegisterTypeForAjax(typeof(AjaxUserProfile));
                }

                if (Request["ShowHelp"] != null)
                {
                    bool tmp;
                    // ShowHelp works the other way round: an unparsable value such as "1" leaves
                    // help on, and only a parsed false turns it off.
                    _actionPanel.ShowHelp = !bool.TryParse(Request["ShowHelp"], out tmp) || tmp;
                }

                if (Request["ShowLinks"] != null)
                {
                    bool showLinks;
                    _actionPanel.ShowLinks = bool.TryParse(Request["ShowLinks"], out showLinks) && showLinks;
                }

                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                // Any failure in this method, including one from base.OnLoad, becomes a startup
                // alert instead of propagating.
                RegisterStartupAlert(ex);
            }
        }

        /// <summary>
        /// OnPreRender
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected override void OnPreRender(EventArgs e)
        {
            RegisterScriptFile("/SPS/Controls/Dialogs/ContentDlgTaskPanel.js", false);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Init Actionpanel
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected override void OnInit(EventArgs e)
        {
            // The provider is assigned before base.OnInit so it is already set while the base
            // initialization runs.
            _actionPanel.DataProvider = _dataProvider;
            base.OnInit(e);
        }
    }
}
