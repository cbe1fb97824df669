using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>
    /// A row of five stars of which the first Value are filled (0 = not rated). Unless ReadOnly,
    /// a click on a star sets the value in the browser; it posts back in a hidden field named like
    /// the control (the element with the control's ClientID + "_value" that scripts read).
    /// </summary>
    public class Rating : WebControl, IPostBackDataHandler
    {
        public Rating()
            : base(HtmlTextWriterTag.Span)
        {
            CssClass = "Rating";
        }

        /// <summary>Kept between 0 and MaxValue.</summary>
        public int Value
        {
            get { return ViewState["Value"] as int? ?? 0; }
            set { ViewState["Value"] = Math.Max(0, Math.Min(MaxValue, value)); }
        }

        private const int MaxValue = 5;

        public bool ReadOnly
        {
            get { return ViewState["ReadOnly"] as bool? ?? false; }
            set { ViewState["ReadOnly"] = value; }
        }

        private string ValueFieldId
        {
            get { return ClientID + "_value"; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null && !ReadOnly)
                Page.RegisterRequiresPostBack(this);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int value = Value;
            for (int star = 1; star <= MaxValue; star++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, star <= value ? "RatingStar RatingStarFilled" : "RatingStar RatingStarEmpty");
                if (!ReadOnly && Enabled)
                {
                    // Sets the hidden value and fills the stars up to the clicked one.
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format(CultureInfo.InvariantCulture,
                        "var f=document.getElementById('{0}');f.value='{1}';var s=this.parentNode.getElementsByTagName('span');for(var i=0;i<s.length;i++){{s[i].className=i<{1}?'RatingStar RatingStarFilled':'RatingStar RatingStarEmpty';}}",
                        ValueFieldId, star));
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ValueFieldId);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, value.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int posted;
            if (ReadOnly || !int.TryParse(postCollection[postDataKey], NumberStyles.Integer, CultureInfo.InvariantCulture, out posted) || posted == Value)
                return false;
            Value = posted;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }
}
