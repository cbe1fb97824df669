/*
 * Renders a message bar whose closed state travels through a hidden field. The close button's
 * script sets the field to true and hides the div. LoadPostData then copies the posted field into
 * ClosedByClient in view state, and rendering keeps the bar hidden and writes the field back as
 * true. OnPreRender registers the control for post data because the field's name is not the
 * control's UniqueID. The bar is shown unless ShowOnPageLoad is set to false or the user closed
 * it.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// A bar above the content that shows one message of a kind (information, warning, error).
    /// It is hidden until ShowOnPageLoad is set; with the close button the user hides it, and the
    /// hidden field posts that back (ClosedByClient).
    /// </summary>
    public class InformationBar : WebControl, IPostBackDataHandler
    {
        public enum InformationType
        {
            Information,
            Warning,
            Error
        }

        public InformationBar()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public InformationType Type
        {
            get { return ViewState["Type"] is InformationType ? (InformationType)ViewState["Type"] : InformationType.Information; }
            set { ViewState["Type"] = value; }
        }

        public string Message
        {
            get { return ViewState["Message"] as string ?? string.Empty; }
            set { ViewState["Message"] = value; }
        }

        public bool ShowOnPageLoad
        {
            // Unset means shown; only an explicit false hides the bar.
            get { return ViewState["ShowOnPageLoad"] as bool? ?? true; }
            set { ViewState["ShowOnPageLoad"] = value; }
        }

        public bool ShowCloseButton
        {
            get { return ViewState["ShowCloseButton"] as bool? ?? false; }
            set { ViewState["ShowCloseButton"] = value; }
        }

        /// <summary>True once the user closed the bar; null when nothing was posted.</summary>
        public bool? ClosedByClient
        {
            get { return ViewState["ClosedByClient"] as bool?; }
            private set { ViewState["ClosedByClient"] = value; }
        }

        private string ClosedFieldName
        {
            // Suffixing the UniqueID keeps the field name distinct when several bars are on one
            // page.
            get { return UniqueID + "$closed"; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Without this registration the page would not call LoadPostData, since no posted key
            // equals the UniqueID, and a close would be lost on the next post back.
            if (Page != null)
                Page.RegisterRequiresPostBack(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            // For example, Type Warning with CssClass "top" gives the class "InformationBar
            // InformationBarWarning top". The id and class are written here directly.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "InformationBar InformationBar" + Type + (string.IsNullOrEmpty(CssClass) ? string.Empty : " " + CssClass));
            if (!ShowOnPageLoad || ClosedByClient == true)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The hidden input is rendered first so that the close script's
            // getElementsByTagName('input')[0] finds it.
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, ClosedFieldName);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, ClosedByClient == true ? "true" : string.Empty);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(HttpUtility.HtmlEncode(Message));
            writer.RenderEndTag();

            if (ShowCloseButton)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "InformationBarClose");
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "var b=this.parentNode;b.getElementsByTagName('input')[0].value='true';b.style.display='none';");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("&times;");
                writer.RenderEndTag();
            }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // An absent field leaves ClosedByClient as it was. "true" sets it to true, and any
            // other value, including empty, sets it to false. Returning false means
            // RaisePostDataChangedEvent is never called.
            string posted = postCollection[ClosedFieldName];
            if (posted == null)
                return false;
            ClosedByClient = posted == "true";
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }
    }
}
