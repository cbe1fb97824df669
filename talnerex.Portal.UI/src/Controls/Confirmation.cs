using System.Web.UI;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Popup that shows one message of a kind (information, warning, error, question, success) above
    /// its buttons. The message is Message, or the resource MessageResourceID; it is written into the
    /// popup's message area, which the client object may fill in again (a message "{0}" is a format).
    /// </summary>
    public class Confirmation : Popup
    {
        public ConfirmationType MessageType
        {
            get { return ViewState["MessageType"] is ConfirmationType ? (ConfirmationType)ViewState["MessageType"] : ConfirmationType.Info; }
            set { ViewState["MessageType"] = value; }
        }

        public string Message
        {
            get { return ViewState["Message"] as string ?? string.Empty; }
            set { ViewState["Message"] = value; }
        }

        public string MessageResourceID
        {
            get { return ViewState["MessageResourceID"] as string ?? string.Empty; }
            set { ViewState["MessageResourceID"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);

            string message = Message.Length > 0 ? Message
                : (MessageResourceID.Length > 0 ? GetPageString(MessageResourceID) : string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "confirmMessage confirm" + MessageType);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, MessageContainerID);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText(message);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
