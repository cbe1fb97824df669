using System.Web.UI;
using System.Web.UI.WebControls;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// A feedback button whose dialog (a user control template, DialogTemplatePath or else
    /// DefaultDialogTemplatePath) is loaded as the control's child; the rating captions are the dialog's texts.
    /// </summary>
    public class FeedbackControl : WebControl
    {
        public FeedbackControl() : base(HtmlTextWriterTag.Div)
        {
        }

        public string DefaultDialogTemplatePath { get; set; }

        public string DialogTemplatePath { get; set; }

        public string DialogRatingVeryBad { get; set; } = "Very bad";

        public string DialogRatingBad { get; set; } = "Bad";

        public string DialogRatingAverage { get; set; } = "Average";

        public string DialogRatingGood { get; set; } = "Good";

        public string DialogRatingVeryGood { get; set; } = "Very good";

        /// <summary>The template path in use.</summary>
        public string TemplatePath => string.IsNullOrEmpty(DialogTemplatePath) ? DefaultDialogTemplatePath : DialogTemplatePath;

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (Page != null && !string.IsNullOrEmpty(TemplatePath))
            {
                Control template = Page.LoadControl(TemplatePath);
                SetOwner(template);
                Controls.Add(template);
            }
            base.CreateChildControls();
        }

        /// <summary>Hands this control to a template typed for a derived feedback control.</summary>
        protected virtual void SetOwner(Control template)
        {
            var property = template.GetType().GetProperty("Owner");
            if (property != null && property.CanWrite && property.PropertyType.IsInstanceOfType(this))
                property.SetValue(template, this, null);
        }
    }
}
