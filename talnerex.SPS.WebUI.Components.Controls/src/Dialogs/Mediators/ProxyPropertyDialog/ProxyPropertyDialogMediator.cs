/*
 * During prerendering, assigns a JavaScript namespace to SPS.PropertyDialogContainer.ProxyPage and
 * registers an optional script file; each part is emitted only when its property is non-empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Mediators.ProxyPropertyDialog
{
    /// <summary>
    /// Zusammenfassungsbeschreibung für ProxyPropertyDialogMediator
    /// </summary>
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand, Level=AspNetHostingPermissionLevel.Minimal)]
    public class ProxyPropertyDialogMediator : PlaceHolder
    {
        #region Private fields
        private string _jsSource = string.Empty;
        /// <summary>
        /// Inserted unchanged into script, so the browser evaluates it as a JavaScript expression
        /// rather than as text.
        /// </summary>
        private string _jsPageNamespace = string.Empty;
        #endregion

        #region Public Methods

        /// <summary>
        /// Top Level ProxyPage
        /// </summary>
        public string JsSourcePage
        {
            get
            {
                return _jsSource;
            }
            set
            {
                _jsSource = value;
            }
        }

        /// <summary>
        /// ProxyPage Namespace
        /// </summary>
        public string JsPageNamespace
        {
            get
            {
                return _jsPageNamespace;
            }
            set
            {
                _jsPageNamespace = value;
            }
        }

        #endregion

        #region Override

        protected override void OnPreRender(EventArgs e)
        {
            // Because the key "ProxyPage" is fixed for this type, only the first instance on a
            // page that reaches this line registers its namespace; ASP.NET ignores later
            // registrations with the same type and key.
            if (!string.IsNullOrEmpty(JsPageNamespace))
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ProxyPage", string.Format("<script> SPS.PropertyDialogContainer.ProxyPage = {0}; </script>", JsPageNamespace));
            if (!string.IsNullOrEmpty(JsSourcePage))
            {
                // The path is passed unchanged to ScriptHelper.
                ScriptHelper.RegisterScriptFile(this.Page, JsSourcePage, false);
            }
            
            base.OnPreRender(e);
        }

        #endregion
    }
}
