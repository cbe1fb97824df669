using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Button of the portal pages. With a NavigateUrl it is a plain link to that address, else it posts
    /// back like a LinkButton. A major button is the one drawn highlighted among its neighbours; a
    /// button with progress bar texts shows them in the page's progress animation while the page posts.
    /// </summary>
    public class PortalButton : LinkButton
    {
        public string NavigateUrl
        {
            get { return ViewState["NavigateUrl"] as string ?? string.Empty; }
            set { ViewState["NavigateUrl"] = value; }
        }

        public string Tag
        {
            get { return ViewState["Tag"] as string ?? string.Empty; }
            set { ViewState["Tag"] = value; }
        }

        /// <summary>
        /// Resource key of the text (resources of PortalButton), used when no Text is set.
        /// </summary>
        public string TextResourceID
        {
            get { return ViewState["TextResourceID"] as string ?? string.Empty; }
            set { ViewState["TextResourceID"] = value; }
        }

        public bool IsMajor
        {
            get { return ViewState["IsMajor"] is bool && (bool)ViewState["IsMajor"]; }
            set { ViewState["IsMajor"] = value; }
        }

        public string ProgressBarTitleResourceID
        {
            get { return ViewState["ProgressBarTitleResourceID"] as string ?? string.Empty; }
            set { ViewState["ProgressBarTitleResourceID"] = value; }
        }

        public string ProgressBarDescriptionResourceID
        {
            get { return ViewState["ProgressBarDescriptionResourceID"] as string ?? string.Empty; }
            set { ViewState["ProgressBarDescriptionResourceID"] = value; }
        }

        /// <summary>
        /// Progress bar title; wins over ProgressBarTitleResourceID.
        /// </summary>
        public string ProgressBarTitle
        {
            get { return ViewState["ProgressBarTitle"] as string ?? string.Empty; }
            set { ViewState["ProgressBarTitle"] = value; }
        }

        public string ProgressBarDescription
        {
            get { return ViewState["ProgressBarDescription"] as string ?? string.Empty; }
            set { ViewState["ProgressBarDescription"] = value; }
        }

        private string ProgressTitleText
        {
            get { return ProgressBarTitle.Length > 0 ? ProgressBarTitle : (ProgressBarTitleResourceID.Length > 0 ? GRM.GetString(typeof(PortalButton), ProgressBarTitleResourceID) : string.Empty); }
        }

        private string ProgressDescriptionText
        {
            get { return ProgressBarDescription.Length > 0 ? ProgressBarDescription : (ProgressBarDescriptionResourceID.Length > 0 ? GRM.GetString(typeof(PortalButton), ProgressBarDescriptionResourceID) : string.Empty); }
        }

        /// <summary>
        /// A button with a progress bar title needs the progress animation script on the page; a
        /// button that is rendered by hand (as the popups do) registers it here.
        /// </summary>
        public void RegisterProgressBar(Page page, HtmlTextWriter writer)
        {
            if (page != null && ProgressTitleText.Length > 0)
                page.ClientScript.RegisterClientScriptInclude(typeof(PortalButton), "ProgressAnimation", page.ResolveUrl("~/Portal/UserControls/ProgressAnimation.js"));
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            RegisterProgressBar(Page, null);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string cssClass = CssClass;
            CssClass = (cssClass.Length > 0 ? cssClass + " " : string.Empty) + (IsMajor ? "portalButtonMajor" : "portalButtonMinor");
            string progressTitle = ProgressTitleText;
            if (progressTitle.Length > 0)
            {
                writer.AddAttribute("progressBarTitle", progressTitle);
                writer.AddAttribute("progressBarDescription", ProgressDescriptionText);
            }
            if (NavigateUrl.Length > 0 && Enabled)
            {
                // A link button: the address replaces the postback, the client click still runs first.
                if (OnClientClick.Length > 0)
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, OnClientClick);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveClientUrl(NavigateUrl));
                AddDisplayAttributes(writer);
            }
            else
            {
                base.AddAttributesToRender(writer);
            }
            CssClass = cssClass;
        }

        private void AddDisplayAttributes(HtmlTextWriter writer)
        {
            if (ID != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (CssClass.Length > 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            if (ToolTip.Length > 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
            foreach (string key in Attributes.Keys)
                writer.AddAttribute(key, Attributes[key]);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (Text.Length == 0 && TextResourceID.Length > 0 && !HasControls())
                writer.WriteEncodedText(GRM.GetString(typeof(PortalButton), TextResourceID));
            else
                base.RenderContents(writer);
        }
    }
}
