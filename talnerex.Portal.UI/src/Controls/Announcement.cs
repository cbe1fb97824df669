/*
 * Renders an announcement ticker as a single div: an optional encoded header, then either a
 * placeholder with an image and localized text when there are no announcements, or each
 * announcement as its own block with only the first one visible. When there is more than one item
 * and an interval is set, an inline script rotates the blocks on the client by toggling their
 * display. All content comes from plain properties set before rendering; none of them is kept in
 * view state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Announcement ticker: a header line and the announcements, one shown at a time and switched on the
    /// client every <see cref="MillisecondsBetweenAnnouncements"/>; an empty list shows an image and the
    /// resource text <see cref="EmptyListMessageResourceID"/>.
    /// </summary>
    public class Announcement : WebControl
    {
        public Announcement()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string HeaderText { get; set; }

        public string EmptyListMessageResourceID { get; set; }

        public string EmptyListImageUrl { get; set; }

        public AnnouncementInfo[] Announcements { get; set; }

        public int MillisecondsBetweenAnnouncements { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The id lets the rotation script find this div through getElementById; the class
            // falls back to "announcement" when CssClass is empty.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(CssClass) ? "announcement" : CssClass);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(HeaderText))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "announcementHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(HeaderText);
                writer.RenderEndTag();
            }

            // A null Announcements is treated like an empty array, so it shows the empty
            // placeholder.
            AnnouncementInfo[] announcements = Announcements ?? new AnnouncementInfo[0];
            if (announcements.Length == 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "announcementEmpty");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                if (!string.IsNullOrEmpty(EmptyListImageUrl))
                {
                    // ResolveUrl turns an app-relative path starting with "~/" into one the
                    // browser can load.
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(EmptyListImageUrl));
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                if (!string.IsNullOrEmpty(EmptyListMessageResourceID))
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.WriteEncodedText(GRM.GetString(typeof(Announcement), EmptyListMessageResourceID));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
                return;
            }

            for (int i = 0; i < announcements.Length; i++)
            {
                AnnouncementInfo item = announcements[i];
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "announcementItem");
                // Every item after the first starts hidden; the script later reveals them one at a
                // time.
                if (i > 0)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "announcementSubject");
                if (!string.IsNullOrEmpty(item.AnnouncementDetailsUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(item.AnnouncementDetailsUrl));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                else
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                }
                writer.WriteEncodedText(item.Subject ?? string.Empty);
                writer.RenderEndTag();

                if (item.CreatedOn.HasValue)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "announcementDate");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    // The "g" format gives the short date and short time in the current culture.
                    writer.WriteEncodedText(item.CreatedOn.Value.ToString("g"));
                    writer.RenderEndTag();
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "announcementMessage");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // The message is written unencoded, so its HTML markup renders, while the subject
                // and the date are encoded.
                writer.Write(item.Message ?? string.Empty);
                writer.RenderEndTag();

                writer.RenderEndTag();
            }

            // The script is emitted only for two or more items and a positive interval; with three
            // items, n goes 0, 1, 2, 0 through (n+1)%3, hiding the current block before showing
            // the next.
            if (announcements.Length > 1 && MillisecondsBetweenAnnouncements > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                // Doubled braces are string.Format escapes for the script's own braces, and
                // JavaScriptStringEncode keeps the id valid inside the single-quoted literal.
                writer.Write(string.Format(
                    "(function(){{var c=document.getElementById('{0}');var n=0;setInterval(function(){{" +
                    "var items=c.getElementsByClassName('announcementItem');items[n].style.display='none';" +
                    "n=(n+1)%items.length;items[n].style.display='';}},{1});}})();",
                    HttpUtility.JavaScriptStringEncode(ClientID), MillisecondsBetweenAnnouncements));
                writer.RenderEndTag();
            }
        }
    }
}
