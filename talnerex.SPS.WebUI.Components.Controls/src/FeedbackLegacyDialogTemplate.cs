/*
 * Fills in the feedback dialog template from its owning HtmlFeedbackControl. The rating slider
 * items take their labels and tooltips from the owner, and a description field is added to
 * DescriptionContainer. For Internet Explorer requests that field is an HtmlEditor bound to the
 * owner's object type and ID. For other browsers it is a plain multi-line text box. On load, the
 * slider's client ID is published to the page as a global script variable.
 */
#region Using Directives

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebToolbar;
using Telerik.Web.UI;
using Valnonex.Web.UI.Controls;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.WebUI.Components.Controls.Feedback;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls
{
	public class FeedbackLegacyDialogTemplate: UserControlTemplate<HtmlFeedbackControl>
    {
        protected HtmlGenericControl DescriptionContainer;
        protected RadSliderItem RatingVeryBad;
        protected RadSliderItem RatingBad;
        protected RadSliderItem RatingAverage;
        protected RadSliderItem RatingGood;
        protected RadSliderItem RatingVeryGood;
        protected RadSlider RatingSlider;

        protected override void CreateChildControls()
        {
            // Only the two end items get visible text. The three middle items get tooltips only.
            RatingVeryBad.Text = Owner.DialogRatingVeryBad;
            RatingVeryBad.ToolTip = Owner.DialogRatingVeryBad;

            RatingBad.ToolTip = Owner.DialogRatingBad;

            RatingVeryGood.Text = Owner.DialogRatingVeryGood;
            RatingVeryGood.ToolTip = Owner.DialogRatingVeryGood;

            RatingGood.ToolTip = Owner.DialogRatingGood;

            RatingAverage.ToolTip = Owner.DialogRatingAverage;

            // The two branches add controls with different IDs, FeedbackDescription and
            // FeedbackDescriptionArea. Code that reads the description has to look for whichever
            // one was created.
            if (ClientRequestHelper.IsIE(HttpContext.Current.Request))
            {
                DescriptionContainer.Controls.Add(new HtmlEditor
                {
                    ID = "FeedbackDescription",
                    ObjectTypeID = Owner.TypeId,
                    ObjectID = Owner.ObjectId,
                    Height = Unit.Pixel(150),
                    Width = Unit.Percentage(100)
                });
            }
            else
            {
                DescriptionContainer.Controls.Add(new TextBox
                {
                    ID = "FeedbackDescriptionArea",
                    TextMode = TextBoxMode.MultiLine,
                    Height = Unit.Pixel(160),
                    Width = Unit.Percentage(100)
                });
            }
            base.CreateChildControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            // ASP.NET registers a script block only once per type and key. With the fixed key
            // "sliderID", only the first instance on a page emits its slider ID.
            Page.ClientScript.RegisterClientScriptBlock(
                GetType(),
                "sliderID",
                string.Format("<script>var sliderID = '{0}'; </script>", RatingSlider.ClientID)
            );
            base.OnLoad(e);
        }
    }
}
