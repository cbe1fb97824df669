/*
 * Shows HTML description content in an iframe. Before rendering, it puts the HTML into a hidden
 * field and gives the iframe attributes naming that field and a localized image alt text. It also
 * points the iframe's src at the Description page, passing the iframe's own client ID. The
 * registered startup script adds that ID to a client-side list and includes the scripts that use
 * it.
 */
using System;
using System.Web.UI.HtmlControls;

using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for FrameDescription
	/// </summary>
	public class FrameDescription : BaseUserControl
	{
		protected HtmlInputHidden HiddenDescription;
		protected HtmlContainerControl DescriptionFrame; // the iframe: Mono's System.Web has no HtmlIframe

        private string _html;
        public string Html
        {
            get { return _html; }
            set { _html = value; }
        }
		
		/// <summary>
		/// Returns user control main html table
		/// </summary>
		public override HtmlTable MainTableControl
		{
			// There is no main table; the content lives in the iframe.
			get { return null; }
		}

		/// <summary>
		/// OnPreRender
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

            // Html is copied here, so any value assigned before prerender is what reaches the
            // page.
            HiddenDescription.Value = Html;
            DescriptionFrame.Attributes["fdHiddenId"] = HiddenDescription.ClientID;
            DescriptionFrame.Attributes["fdImgAlt"] = GRM.GetString(typeof(FrameDescription), "ImageAlt");
            DescriptionFrame.Attributes["src"] = this.ResolveUrl(String.Format("~/Portal/UserControls/Description.aspx?FrameId={0}", DescriptionFrame.ClientID));

		}

		/// <summary>
		/// Setup scripts
		/// </summary>
		protected override void RegisterScripts()
		{
			base.RegisterScripts();

            PageHelper.RegisterStartupJS(this.Page, this.ClientID, string.Format("descriptionFramesId.push('{0}');", DescriptionFrame.ClientID));
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveClientUrl("~/Portal/Scripts/ImageUtility.js"));
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveClientUrl("~/Portal/UserControls/FrameDescription.js"));
		}
	}
}
