using System.Web.UI;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Panel of the portal pages: a web panel with a header line above its content. The header is
    /// HeaderText, or the resource HeaderTextResourceID read through GetPageString.
    /// </summary>
    public class Panel : System.Web.UI.WebControls.Panel
    {
        public string HeaderText
        {
            get { return ViewState["HeaderText"] as string ?? string.Empty; }
            set { ViewState["HeaderText"] = value; }
        }

        public string HeaderTextResourceID
        {
            get { return ViewState["HeaderTextResourceID"] as string ?? string.Empty; }
            set { ViewState["HeaderTextResourceID"] = value; }
        }

        /// <summary>
        /// Titles of the panel's tabs, shown in the header line; the page's script switches the tab contents.
        /// </summary>
        public string[] Tabs
        {
            get { return ViewState["Tabs"] as string[] ?? new string[0]; }
            set { ViewState["Tabs"] = value; }
        }

        public int SelectedTabIndex
        {
            get { return ViewState["SelectedTabIndex"] is int ? (int)ViewState["SelectedTabIndex"] : 0; }
            set { ViewState["SelectedTabIndex"] = value; }
        }

        /// <summary>
        /// Adds space below the header line (class "panelHeaderPadding" beside "panelHeader").
        /// </summary>
        public bool AddHeaderPadding
        {
            get { return ViewState["AddHeaderPadding"] is bool && (bool)ViewState["AddHeaderPadding"]; }
            set { ViewState["AddHeaderPadding"] = value; }
        }

        /// <summary>
        /// Localized string of this panel's resources.
        /// </summary>
        public virtual string GetPageString(string id)
        {
            return GRM.GetString(typeof(Panel), id);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // HeaderText set in code wins over the resource key.
            string header = HeaderText.Length > 0 ? HeaderText
                : (HeaderTextResourceID.Length > 0 ? GetPageString(HeaderTextResourceID) : string.Empty);
            string[] tabs = Tabs;
            if (header.Length > 0 || tabs.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, AddHeaderPadding ? "panelHeader panelHeaderPadding" : "panelHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(header);
                for (int i = 0; i < tabs.Length; i++)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, i == SelectedTabIndex ? "panelTab panelTabSelected" : "panelTab");
                    writer.AddAttribute("data-tabindex", i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.WriteEncodedText(tabs[i]);
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    }
}
