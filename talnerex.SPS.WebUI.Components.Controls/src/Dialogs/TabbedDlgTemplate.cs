/*
 * Dialog page with a tab strip in which each tab's key is used as a user-control path and loaded
 * into Content. The current key is kept in ViewState. On the first request it is set to the first
 * tab's key. Page_Load reloads that control on every request so it exists on postbacks. A tab
 * click replaces the key and swaps in the new control.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebTab;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class TabbedDlgTemplate : DlgBase
    {
        protected UltraWebTab DlgTab;
        protected HtmlGenericControl	Content;

        public string CurrentContent
        {
            get
            {
                // Throws a NullReferenceException if read before any value is stored, which means
                // before Page_Load runs on the first request.
                return ViewState["CurrentContent"].ToString();
            }
            set
            {
                ViewState["CurrentContent"] = value;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
		{	
            if (!IsPostBack)
            {
                CurrentContent = DlgTab.Tabs[0].Key;
            }

            // Reloaded on every request because dynamically added controls are not recreated by
            // ASP.NET across postbacks.
            Content.Controls.Add(Page.LoadControl(CurrentContent));
        }

        private void DlgTab_TabClick(object sender, Infragistics.WebUI.UltraWebTab.WebTabEvent e)
        {
            CurrentContent = e.Tab.Key;

            // The click is handled after Page_Load, so the previous tab's control loaded there is
            // cleared first. This leaves only the new tab's content in Content.
            Content.Controls.Clear();
            Content.Controls.Add(Page.LoadControl(CurrentContent));
        }

        protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
        #region Vom Web Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{    
            this.DlgTab.TabClick += new Infragistics.WebUI.UltraWebTab.TabClickEventHandler(this.DlgTab_TabClick);
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
    }
}
