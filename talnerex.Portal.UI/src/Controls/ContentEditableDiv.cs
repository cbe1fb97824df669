/*
 * Builds an editable HTML area from a contenteditable div and a hidden field, and registers a
 * client script object that receives both client IDs. Html reads from the hidden field, which
 * carries the posted value, but writes to the div's markup. On a postback with ViewStateEnabled
 * set, OnPreRender copies the posted value back into the div so the user sees what they submitted.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Html has different sources for reading and writing: the getter returns the hidden field's
    /// value and the setter fills the editable div.
    /// </summary>
    public class ContentEditableDiv : CompositeControl
    {
        #region Properties
        public string Html
        {
            // This returns an empty string when the hidden child cannot be found.
            get
            {
                HiddenField hidden = FindControl(HiddenControlId) as HiddenField;
                return hidden != null ? hidden.Value : string.Empty;
            }
            // Assignments are silently dropped when the div child cannot be found.
            set
            {
                HtmlGenericControl div = FindControl(EditableDivControlId) as HtmlGenericControl;
                if (div != null)
                {
                    div.InnerHtml = value;
                }
            }
        }

        private string HiddenControlId
        {
            get
            {
                return "hidden";
            }
        }

        private string EditableDivControlId
        {
            get
            {
                return "editableDiv";
            }
        }
        #endregion

        /// <summary>
        /// The outer element is rendered as a div.
        /// </summary>
        protected override string TagName
        {
            get { return HtmlTextWriterTag.Div.ToString(); }
        }

        protected override void CreateChildControls()
        {
            // Clearing first stops repeated calls from adding a second div and hidden field.
            Controls.Clear();

            CreateControlHierarchy();

            // When the flag is off, child view state is discarded, so content is not restored from
            // ViewState.
            if (!ViewStateEnabled)
                ClearChildViewState();
        }

        protected virtual void CreateControlHierarchy()
        {
            HtmlGenericControl editableDiv = new HtmlGenericControl("div");
            editableDiv.Attributes.Add("class", "contentEditableDiv");
            editableDiv.Attributes.Add("contenteditable", "true");
            // The control's Width and Height are copied at the time the children are built. Later
            // changes do not reach the inner div unless the children are rebuilt.
            editableDiv.Style.Add(HtmlTextWriterStyle.Width, Width.ToString());
            editableDiv.Style.Add(HtmlTextWriterStyle.Height, Height.ToString());

            editableDiv.ID = EditableDivControlId;


            // The hidden field keeps view state only when ViewStateEnabled is set.
            HiddenField hidden = new HiddenField()
                                     {
                                         ID = HiddenControlId, 
                                         EnableViewState = ViewStateEnabled
                                     };

            Controls.Add(editableDiv);
            Controls.Add(hidden);

        }

        protected override void OnPreRender(System.EventArgs e)
        {
            // This copies the posted hidden value into the div. Without it, the div would lose the
            // submitted content after a postback.
            if (Page.IsPostBack && ViewStateEnabled) Html = Html;

            string version = PageHelper.GetScriptsVersion(Page);

            PageHelper.RegisterClientScriptInclude(Page, "~/Portal/Controls/ContentEditableDiv.js", version);

            // Creates a global JavaScript variable named after the control ID, built with the
            // client IDs of the div and the hidden field.
            string script = string.Format("var {0} = new talnerex.ContentEditableDiv('{1}','{2}');",
                                          ID, FindControl(EditableDivControlId).ClientID, FindControl(HiddenControlId).ClientID);

            Page.ClientScript.RegisterClientScriptBlock(GetType(), ID, script, true);


            base.OnPreRender(e);
        }

        /// <summary>
        /// Defaults to false, which means no view state and no restoring of content after a
        /// postback.
        /// </summary>
        public bool ViewStateEnabled { get; set; }

    }
}
