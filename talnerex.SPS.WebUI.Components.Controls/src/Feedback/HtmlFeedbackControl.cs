/*
 * Feedback control that points its dialog at the HTML feedback template. On construction it sets a
 * fixed type id and takes the object id from the current SpsPrincipal's user, so both are fixed
 * when the control is created.
 */
using System;
using System.Security.Principal;
using System.Web.UI;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.Security;

namespace talnerex.SPS.WebUI.Components.Controls.Feedback
{
    [AjaxControlToolkit.ClientScriptResource("Valnonex.Web.UI.Controls.HtmlFeedbackControl", "talnerex.SPS.WebUI.Components.Controls.Feedback.HtmlFeedbackControl")]
    public class HtmlFeedbackControl : FeedbackControl
    {
        internal Guid TypeId { get; set; }
        internal Guid ObjectId { get; set; }

        public HtmlFeedbackControl()
        {
            DefaultDialogTemplatePath = "~/Controls/Feedback/HtmlFeedbackDialogTemplate.ascx";
            TypeId = new Guid("3BEBB23B-C17F-43CA-8385-47427D60C476");
            // Read once in the constructor, so the current principal must be available when the
            // control is instantiated.
            ObjectId = SpsPrincipal.Current.Identity.UserObjectID;
        }
    }
}
