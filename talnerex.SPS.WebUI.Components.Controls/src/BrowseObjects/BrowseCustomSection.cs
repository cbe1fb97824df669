/*
 * A popup page for editing a custom section text and an optional second text, both held in session
 * under a key passed on the query string. On the first request it takes the key and the
 * UseExtendMode flag from the request, stores both in ViewState and fills the two text boxes from
 * the session entries. Clicking OK only raises a flag. OnPreRender then saves both texts through
 * TemplateTextBoxAjax.SetCustomSection and writes a script that returns the key to the opener and
 * closes the top window.
 */
using System;
using System.ComponentModel;
using System.Web;

using Infragistics.WebUI.UltraWebGrid;

using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
	/// <summary>
	/// Summary description for BrowseCustomSection.
	/// </summary>
	public class BrowseCustomSection : BaseWebForm
	{
        protected System.Web.UI.HtmlControls.HtmlTableCell Container;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdHeader1;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdHeader2;
        protected System.Web.UI.HtmlControls.HtmlTableRow trText;
        protected System.Web.UI.WebControls.TextBox CustomSectionText;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Button btnOk;
        protected System.Web.UI.WebControls.TextBox CustomSection;

        /// <summary>
        /// Set by btnOk_Click, which ASP.NET raises after OnLoad and before OnPreRender in the same
        /// postback, so OnPreRender sees it within that request.
        /// </summary>
        private bool _eventClose = false;

        #region -- properties --

        /// <summary>
        /// Read from the request only on the first load, then carried through postbacks in
        /// ViewState.
        /// </summary>
        protected string SessionKey
        {
            get { return ViewState["SessionKey"] as string; }
            set { ViewState["SessionKey"] = value; }
        }

        protected string SessionKeyText
        {
            // For a key "abc" this gives "abc_Text"; both names get
            // TemplateTextBoxAjax.SessionKeyPrefix added before the session lookup.
            get { return SessionKey + "_Text"; }
        }

        protected bool UseExtendMode
        {
            // The cast to object lets false stand in when nothing was stored; unboxing a null to
            // bool would throw.
            get { return (bool)(ViewState["UseExtendMode"] ?? (object)false); }
            set { ViewState["UseExtendMode"] = value; }
        }
        #endregion -- properties --

        #region Lifecycle

        protected override void OnLoad(EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Null when the parameter is absent, which skips the session lookups below.
                SessionKey = Page.Request["XmlSessionKey"];

                if (!string.IsNullOrEmpty(SessionKey))
                {
                    string customSection = (Session[TemplateTextBoxAjax.SessionKeyPrefix + SessionKey] as string);
                    if (!string.IsNullOrEmpty(customSection))
                    {
                        CustomSection.Text = customSection;
                    }

                    string customSectionText = (Session[TemplateTextBoxAjax.SessionKeyPrefix + SessionKeyText] as string);

                    if (!string.IsNullOrEmpty(customSectionText))
                    {
                        CustomSectionText.Text = customSectionText;
                    }
                }

                // Changed only when the parameter is present and non-empty, with false passed as
                // the fallback to ParseBool.
                if (!string.IsNullOrEmpty(Page.Request["UseExtendMode"]))
                {
                    UseExtendMode = ConvertHelper.ParseBool(Page.Request["UseExtendMode"], false);
                }
            }

            // Runs on every request, so the row's visibility always follows the stored mode.
            if (UseExtendMode)
            {
                trText.Style.Add("display", "block");
            }
            else
            {
                trText.Style.Add("display", "none");
            }

            // Event handlers are not kept between requests, so this is attached on each load,
            // before postback events are raised.
            btnOk.Click += new EventHandler(btnOk_Click);

            base.OnLoad(e);
        }

  
        private void btnOk_Click(object sender, EventArgs e)
        {
            _eventClose = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (_eventClose)
            {
                if (!string.IsNullOrEmpty(SessionKey))
                {
                    // The texts are stored only when there is a key; otherwise the window returns
                    // null and nothing is saved.
                    TemplateTextBoxAjax.SetCustomSection(SessionKey, CustomSection.Text, CustomSectionText.Text);

                    Page.Response.Write("<script>");
                    // The encoding escapes quotes, so the key cannot end the single-quoted script
                    // literal early.
                    Page.Response.Write("top.window.returnValue = '" + HttpUtility.JavaScriptStringEncode(SessionKey) + "';");
                    Page.Response.Write("top.window.close();");
                    Page.Response.Write("</script>");
                    // Flush sends the script ahead of the page markup; the rest of the page still
                    // renders afterwards.
                    Page.Response.Flush();
                }
                else
                {
                    Page.Response.Write("<script>");
                    Page.Response.Write("top.window.returnValue = null;");
                    Page.Response.Write("top.window.close();");
                    Page.Response.Write("</script>");
                    Page.Response.Flush();
                }
            }

            tdHeader1.InnerText = GetPageString("Header1");
            tdHeader2.InnerText = GetPageString("Header2");

            base.OnPreRender(e);
        }
        #endregion


    }
}
