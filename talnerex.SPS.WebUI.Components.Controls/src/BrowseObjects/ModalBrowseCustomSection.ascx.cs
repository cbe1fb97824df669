using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
	/// <summary>
	/// Summary description for ModalBrowseCustomSection.
	/// </summary>
	public class ModalBrowseCustomSection : BaseWebForm
	{
		protected talnerex.SPS.WebUI.Components.Controls.MsgExchange.MsgIframe DlgContent;

		private void Page_Load(object sender, System.EventArgs e)
		{
			string content = Request.QueryString["Content"];
			// When Content is rejected, the iframe src is left unset.
			if (!IsLocalUrl(content))
				return;

			DlgContent.Attributes["src"] = string.Format("{0}?Control={1}&UseExtendMode={2}&XmlSessionKey={3}",
				content,
				Request.QueryString["Control"],
				Request.QueryString["UseExtendMode"],
				Request.QueryString["XmlSessionKey"]);
		}

		private static bool IsLocalUrl(string url)
		{
			// Empty or missing Content is accepted and gives a src beginning with "?", which
			// resolves against this page.
			if (string.IsNullOrEmpty(url))
				return true;
			foreach (char c in url)
			{
				if (char.IsControl(c))
					return false;
			}
			string trimmed = url.Trim();
			// Browsers read a leading "//" or backslash as another host.
			if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\"))
				return false;
			int colon = trimmed.IndexOf(':');
			int delimiter = trimmed.IndexOfAny(new char[] { '/', '?', '#' });
			// A colon before any '/', '?' or '#' marks a scheme such as "http:". A later colon, as
			// in "a.aspx?t=1:2", is allowed.
			if (colon >= 0 && (delimiter < 0 || colon < delimiter))
				return false;
			return true;
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
